using System;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// EventHandler for the .NET Rendering Manager Events
    /// </summary>
    public delegate void RenderingManagerEvent(string eventMessage);

    /// <summary>
    /// EventHandler for the .NET Rendering Manager System Monitoring Events
    /// </summary>
    public delegate void HandlerForCPUMonitoring(float CurrentCpuLoad, int SuggestedFps);
}
