/*
 * Declares the contract for an opened device. It answers configuration, clip, timeline and
 * snapshot queries, and hands out renderers and clip writers that callers return through matching
 * release methods. It also groups cameras into synchronized playback under an integer operation
 * ID.
 */
using System;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    public interface IRMStreamDevice
    {
        /// <summary>
        /// EventHandler for .NET Rendering manager events
        /// </summary>
        event RenderingManagerEvent OnRMStreamDeviceEvent;
        bool GetLastErrorInfo(ref string LastErrorInfo);
        TrinityErrorInfo GetLastErrorInfo();
        UInt32 GetID();
        string UniqueKey
        {
            get;
            set;
        }

        bool UniqueIDSpecified
        {
            get;
            set;
        }

        TRESULT GetConfiguration(string selector, ref string configurationResult);

        TRESULT GetCapabilities(ref string strCapabilities);

        TRESULT EnumerateClips(string enumerateClipCriteria, ref string clipDataResult);

        TRESULT GetTimelineData(string timelineDataCriteria, ref string timelineResult);

        /// <summary>
        /// Snapshots come back as an ITrinityImage array written through ref, so the method can
        /// supply a new array of any length.
        /// </summary>
        TRESULT GetSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray);

        TRESULT GetPeriodicSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray);

        TRESULT GetRenderer(string rendererInitializeParameters, ref IRMRenderer renderer);

        TRESULT GetRenderer(string rendererInitializeParameters, string liveSteamParams, ref IRMRenderer renderer);

        /// <summary>
        /// Takes the renderer by ref, so the call can overwrite the caller's variable, for example
        /// with null.
        /// </summary>
        TRESULT ReleaseRenderer(ref IRMRenderer renderer);

        TRESULT GetClipWriter(string clipExportInitParams, ref IRMClipWriter clipWriter);

        TRESULT ReleaseClipWriter(ref IRMClipWriter clipWriter);


        TRESULT GetCameraRenderer(string rendererInitializeParameters, ref IRMRenderer renderer);

        TRESULT ReleaseCameraRenderer(ref IRMRenderer renderer);

        /// <summary>
        /// Returns syncOperationID through out, and AddCameraToSyncplayback and DisableSyncPlayback
        /// take that ID to name the same sync group.
        /// </summary>
        TRESULT InitializeSyncPlayback(SyncPlaybackInitParams syncPlaybackInfo, out Int32 syncOperationID);

        TRESULT SetSyncPlaybackParameter(SyncPlaybackInitParams syncPlaybackInfo);

        TRESULT AddCameraToSyncplayback(Int32 syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer);

        TRESULT DisableSyncPlayback(Int32 syncOperationID);
        string Address
        {
            get;
        }
        /// <summary>
        /// Type of Device opened such as NVR, HD, DVR etc
        /// </summary>
        string DeviceType
        {
            get;
        }
        /// <summary>
        /// Allows to add a reference count
        /// </summary>
        void AddClientReference();

        /// <summary>
        /// Takes a flag plus a settings string that control how daylight saving time is applied
        /// during playback.
        /// </summary>
        TRESULT SetDSTPlaybackMode(bool bSetDSTPlaybackMode, string DSTSettings);
    }
}
