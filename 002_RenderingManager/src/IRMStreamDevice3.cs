using System;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Listing IRMStreamDevice again is merged with the copy inherited through IRMStreamDevice2.
    /// </summary>
    public interface IRMStreamDevice3 : IRMStreamDevice2, IRMStreamDevice
    {
        #region "Additional Rendermanager API for Multicontext dynamic adjustment"
        /// <summary>
        /// The sync playback calls follow the same pattern with a leading
        /// trinityDeviceRendererParams string. The syncOperationID returned here is what the other
        /// three take.
        /// </summary>
        TRESULT InitializeSyncPlayback(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo, out Int32 syncOperationID);

        TRESULT SetSyncPlaybackParameter(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo);

        TRESULT AddCameraToSyncplayback(string trinityDeviceRendererParams, Int32 syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer);
        

        /// <summary>
        /// Same operation ID as returned by the InitializeSyncPlayback overload above.
        /// </summary>
        TRESULT DisableSyncPlayback(string trinityDeviceRendererParams, Int32 syncOperationID);
        /// <summary>
        /// Enable or disable DST setting. 
        /// Note: This API will be called at the time of opening device add the latest change in DST setting.
        /// </summary>
        /// <param name="bSetDSTPlaybackMode">is True playback API will consider DST setting</param>
        /// <param name="DSTSettings">DST setting, default value is null.</param>
        /// <returns>Return S_OK if success full otherwise return error on error.</returns>
        TRESULT SetDSTPlaybackMode(string trinityDeviceRendererParams, bool bSetDSTPlaybackMode, string DSTSettings);
        #endregion
    }
}
