/*
 * Groups one IVideoDevice with its stream devices keyed by int. Add overwrites an existing key.
 * Remove drops an entry only when its Cleanup(true) reports no remaining references. RemoveAll and
 * Cleanup clean every entry and clear the map regardless of what each cleanup returns, and Cleanup
 * also releases the video device.
 */
using System;
using System.Collections.Generic;

using Trinity.ServiceAgent;
using Trinity.Runtime.Rendering;

namespace Trinity.Services.RenderingManager
{
    internal class VideoDeviceInfo
    {
        public IVideoDevice VideoDevice;
        private Dictionary<int, StreamDeviceInfo> StreamDeviceMap = new Dictionary<int, StreamDeviceInfo>();

        /// <summary>
        /// A missing key yields null instead of throwing KeyNotFoundException.
        /// </summary>
        public StreamDeviceInfo this[int key]
        {
            get
            {
                if (StreamDeviceMap.ContainsKey(key))
                {
                    return StreamDeviceMap[key];
                }
                return null;
            }
        }

        public Boolean ContainsKey(int key)
        {
            return StreamDeviceMap.ContainsKey(key);
        }

        /// <summary>
        /// Inserts or replaces without cleaning up a replaced StreamDeviceInfo. It returns false
        /// only if the dictionary throws.
        /// </summary>
        public Boolean Add(int key, StreamDeviceInfo value)
        {
            try
            {
                if (StreamDeviceMap.ContainsKey(key))
                {
                    StreamDeviceMap[key] = value;
                }
                else
                {
                    StreamDeviceMap.Add(key, value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a snapshot copy in dictionary enumeration order, so later map changes do not
        /// affect the returned array.
        /// </summary>
        public StreamDeviceInfo[] ToArray()
        {
            StreamDeviceInfo[] _streamDeviceInfoArray = new StreamDeviceInfo[StreamDeviceMap.Values.Count];
            StreamDeviceMap.Values.CopyTo(_streamDeviceInfoArray, 0);
            return _streamDeviceInfoArray;
        }

        /// <summary>
        /// Returns false when the key is absent or the device still has client references after
        /// Cleanup(true). In the latter case the entry stays in the map.
        /// </summary>
        public Boolean Remove(int key)
        {
            try
            {
                if(StreamDeviceMap.ContainsKey(key))
                {
                    StreamDeviceInfo sdi = StreamDeviceMap[key];
                    if(sdi.Cleanup(true))
                    {
                        StreamDeviceMap.Remove(key);
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each entry's Cleanup result is ignored, so still-referenced devices are dropped too. If
        /// one cleanup throws, the loop stops, the map is not cleared, and false is returned.
        /// </summary>
        public Boolean RemoveAll()
        {
            try
            {
                foreach (StreamDeviceInfo sdi in StreamDeviceMap.Values)
                {
                    sdi.Cleanup(true);
                }
                StreamDeviceMap.Clear();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cleans and clears the stream devices as RemoveAll does, then cleans up and releases the
        /// video device.
        /// </summary>
        public Boolean Cleanup()
        {
            try
            {
                foreach (StreamDeviceInfo sdi in StreamDeviceMap.Values)
                {
                    sdi.Cleanup(true);
                }
                StreamDeviceMap.Clear();
                if (VideoDevice != null)
                {
                    VideoDevice.Cleanup();
                    VideoDevice = null;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
