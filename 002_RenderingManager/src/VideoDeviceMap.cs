/*
 * Keeps a two-level registry: a string primary key maps to a VideoDeviceInfo, which maps an int
 * secondary key to a StreamDeviceInfo. The Add overloads create the VideoDeviceInfo on demand.
 * Lookups mostly return null or false instead of throwing. Removal and cleanup delegate to
 * VideoDeviceInfo, which in turn calls StreamDeviceInfo.Cleanup. No method here takes a lock.
 */
using System;
using System.Collections.Generic;

using Trinity.ServiceAgent;
using Trinity.Runtime.Rendering;

namespace Trinity.Services.RenderingManager
{
    internal class VideoDeviceMap
    {
        /// <summary>
        /// Top-level map from primary key to the per-device container.
        /// </summary>
        private Dictionary<string, VideoDeviceInfo> VideoDeviceInfoList = new Dictionary<string, VideoDeviceInfo>();

        public int Count
        {
            get
            {
                return VideoDeviceInfoList.Count;
            }
        }

        /// <summary>
        /// A missing key yields null. A null key is not caught here, so the dictionary's
        /// ArgumentNullException reaches the caller.
        /// </summary>
        public VideoDeviceInfo this[string primaryKey]
        {
            get
            {
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    return VideoDeviceInfoList[primaryKey];
                }
                return null;
            }
        }

        /// <summary>
        /// A null streamKey or PrimaryKey ends in the catch and yields null, as does a missing
        /// primary or secondary key.
        /// </summary>
        public StreamDeviceInfo this[StreamDeviceKey streamKey]
        {
            get
            {
                try
                {
                    if (VideoDeviceInfoList.ContainsKey(streamKey.PrimaryKey))
                    {
                        VideoDeviceInfo vi = VideoDeviceInfoList[streamKey.PrimaryKey];
                        return vi[streamKey.SecondaryKey];
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same lookup as the StreamDeviceKey indexer with separate arguments. The catch turns a
        /// null primary key into null.
        /// </summary>
        public StreamDeviceInfo this[string primaryKey, int secondaryKey]
        {
            get
            {
                try
                {
                    if (VideoDeviceInfoList.ContainsKey(primaryKey))
                    {
                        VideoDeviceInfo vi = VideoDeviceInfoList[primaryKey];
                        if (vi.ContainsKey(secondaryKey))
                        {
                            return vi[secondaryKey];
                        }
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Unlike the two-key form, a null primaryKey throws from the dictionary here.
        /// </summary>
        public Boolean ContainsKey(string primaryKey)
        {
            return VideoDeviceInfoList.ContainsKey(primaryKey);
        }

        /// <summary>
        /// False when either level is missing, and false for a null primary key through the catch.
        /// </summary>
        public Boolean ContainsKey(string primaryKey, int secondaryKey)
        {
            try
            {
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    VideoDeviceInfo vi = VideoDeviceInfoList[primaryKey];
                    return vi.ContainsKey(secondaryKey);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the primary entry if needed, with a null VideoDevice, then inserts or replaces
        /// the stream device. For example, Add("a", 2, x) on an empty map creates entry "a" holding
        /// {2: x}.
        /// </summary>
        public Boolean Add(string primaryKey, int secondaryKey, StreamDeviceInfo streamDeviceInfo)
        {
            try
            {
                VideoDeviceInfo videoDeviceInfo = null;
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    videoDeviceInfo = VideoDeviceInfoList[primaryKey];
                }
                else
                {
                    videoDeviceInfo = new VideoDeviceInfo();
                    VideoDeviceInfoList.Add(primaryKey, videoDeviceInfo);
                }
                return videoDeviceInfo.Add(secondaryKey, streamDeviceInfo);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets or replaces the VideoDevice on an existing entry while keeping its stream devices.
        /// The previous video device is not cleaned up here.
        /// </summary>
        public bool Add(string primaryKey, IVideoDevice videoDevice)
        {
            try
            {
                VideoDeviceInfo videoDeviceInfo = null;
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    videoDeviceInfo = VideoDeviceInfoList[primaryKey];
                }
                else
                {
                    videoDeviceInfo = new VideoDeviceInfo();
                    VideoDeviceInfoList.Add(primaryKey, videoDeviceInfo);
                }
                videoDeviceInfo.VideoDevice = videoDevice;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole entry. The old VideoDeviceInfo is not cleaned up, and its stream
        /// devices drop out of this map.
        /// </summary>
        public Boolean Add(string primaryKey, VideoDeviceInfo videoDeviceInfo)
        {
            try 
            {
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    VideoDeviceInfoList[primaryKey] = videoDeviceInfo;
                }
                else
                {
                    VideoDeviceInfoList.Add(primaryKey, videoDeviceInfo);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Flattens every entry's stream devices into one array, which is empty when the map is
        /// empty. Each entry's ToArray is called twice, and the second copy is the one added.
        /// </summary>
        public StreamDeviceInfo[] GetAllStreamDeviceInfo()
        {
            List<StreamDeviceInfo> objStreamDeviceInfos = new List<StreamDeviceInfo>();
            foreach (VideoDeviceInfo objVideoDeviceInfo in VideoDeviceInfoList.Values) 
            {
                StreamDeviceInfo [] arrInfos = objVideoDeviceInfo.ToArray();
                if (arrInfos != null && arrInfos.Length > 0)
                {
                    objStreamDeviceInfos.AddRange(objVideoDeviceInfo.ToArray());
                }
            }
            return objStreamDeviceInfos.ToArray();
        }

        /// <summary>
        /// False when the primary key is absent, otherwise VideoDeviceInfo.Remove's result, which
        /// is false while the device is still referenced.
        /// </summary>
        public Boolean Remove(string primaryKey, int secondaryKey)
        {
            try
            {
                VideoDeviceInfo videoDeviceInfo = null;
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    videoDeviceInfo = VideoDeviceInfoList[primaryKey];
                    return videoDeviceInfo.Remove(secondaryKey);
                }
                return false;
            }
            catch
            {
                return false;   
            }
        }

        /// <summary>
        /// The entry is removed before cleanup, so it is gone even when Cleanup returns false. The
        /// return value reports only that cleanup.
        /// </summary>
        public Boolean Remove(string primaryKey)
        {
            try
            {
                VideoDeviceInfo videoDeviceInfo = null;
                if (VideoDeviceInfoList.ContainsKey(primaryKey))
                {
                    videoDeviceInfo = VideoDeviceInfoList[primaryKey];
                    // Removing first means a throwing cleanup still leaves the key out of the map.
                    VideoDeviceInfoList.Remove(primaryKey);
                    return videoDeviceInfo.Cleanup();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cleans every entry and then clears the map. An exception from one entry stops the loop,
        /// skips the Clear, and returns false.
        /// </summary>
        public Boolean Cleanup()
        {
            try
            {
                foreach (VideoDeviceInfo vi in VideoDeviceInfoList.Values)
                {
                    vi.Cleanup();
                }
                VideoDeviceInfoList.Clear();
            }
            catch 
            {
                return false;
            }
            return true;
        }
    }
}
