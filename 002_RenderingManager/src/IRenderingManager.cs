using System;
using Trinity.Common;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Common.Types.ExceptionTypes;
using Trinity.Runtime.Types;
using Trinity.Utilities;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Trinity.Services.IRenderingManager interface defination
    /// This interface exposes API supported by ReaderManager component to 
    /// .NET consumer.
    /// </summary>
    public interface IRenderingManager
    {
        #region "Event and Delegate to communicate Rendering Manager Events"

        /// <summary>
        /// EventHandler for .NET Rendering manager events
        /// </summary>
        event RenderingManagerEvent OnRenderingManagerEvent;

        #endregion

        #region *** API(s) for .NET Rendering Manager initializaion ***
        /// <summary>
        /// All initialization settings arrive as one parameter string.
        /// </summary>
        TRESULT Initialize(string initParameters);
        bool GetLastErrorInfo(ref string LastErrorInfo);
        TrinityErrorInfo GetLastErrorInfo();

        #endregion Misc API ***3
       
        TRESULT ChangeLogType(TRINITY_LOG_TYPE RenderingManagerLogType);
        /// <summary>
        /// Settable, so the factory can be replaced after construction.
        /// </summary>
        IViewerSDKFactory ConfigService
        {
            get;
            set;
        }
       
        #region *** API(s) for Rendering Manager ADvanced Properties  ***
        /// <summary>
        /// These queries return their results as text through ref strings.
        /// </summary>
        TRESULT GetCapabilities(ref string strCapabilities);
        TRESULT GetGraphicsAdapterInfo(ref string strGraphicAdapterInfo);
        TRESULT GetMonitorInfo(ref string strMonitorInfo);
        TRESULT GetDirectXInfo(ref string strDirectXInfo);
        #endregion
        #region *** API(s) for .NET Rendering Manager StreamDevice maintenance ***
       
        /// <summary>
        /// The device comes back through the ref parameter. There are two release calls for it,
        /// ReleaseStreamDevice and ReleaseStreamDeviceFinal.
        /// </summary>
        TRESULT GetStreamDevice(bool  bUseExistingSession, string DeviceType, string openDeviceParams, string adapterAssemblyInfo, string progID, string className, ref IRMStreamDevice streamDevice);
        
        TRESULT ReleaseStreamDevice(ref IRMStreamDevice streamDevice);
        TRESULT ReleaseStreamDeviceFinal(ref IRMStreamDevice streamDevice);


        #endregion

        #region *** API(s) for .NET Rendering Manager clip maintenance ***
        /// <summary>
        /// Pair each GetClipManager with ReleaseClipManager on the same reference.
        /// </summary>
        TRESULT GetClipManager(ref IRMClipManager clipManagerRef);
       
        TRESULT ReleaseClipManager(ref IRMClipManager clipManagerRef);

        #endregion ***

        #region *** API(s) for ARC Stream Thorttling***
        /// <summary>
        /// Disable monitoring of CPU utilization and readjust number of frames per second based on current CPU utilization and set of rule
        /// </summary>
        /// <returns></returns>
        TRESULT DisableAutoThrottling();
        /// <summary>
        /// Enable monitoring of CPU utilization and readjust number of frames per second based on current CPU utilization and set of rule
        /// </summary>
        /// <returns></returns>
        TRESULT EnableAutoThrottling();
        /// <summary>
        /// Set paramters for adjusting CPU utilization
        /// </summary>
        /// <param name="CpuThreshold"></param>
        /// <param name="SeedFps"></param>
        /// <param name="SamplingDelay"></param>
        /// <returns></returns>
        TRESULT SetAutoThrottlingParams(Int32 CpuThreshold, Int32 SeedFps, Int32 SamplingDelay);

        #endregion

        #region *** API(s) for Trinity component Life time management ***

        /// <summary>
        /// Returns Boolean rather than TRESULT, unlike the other calls.
        /// </summary>
        Boolean Cleanup();
       
      
        #endregion
    }
}
