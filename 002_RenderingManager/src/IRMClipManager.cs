using System;
using Trinity.Runtime.Types;
using Trinity.Common.Types.ErrorTypes;
namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Interface to to expose Clip manager functionalities.
    /// </summary>
    public interface IRMClipManager
    {
        /// <summary>
        /// EventHandler for clip creation progress notification
        /// </summary>
        event RenderingManagerEvent OnClipGenerationStarted;
        /// <summary>
        /// EventHandler for clip generation done.
        /// </summary>
        event RenderingManagerEvent OnClipGenerationDone;
        /// <summary>
        /// EventHandler for clip generation error.
        /// </summary>
        event RenderingManagerEvent OnClipGenerationError;
        bool GetLastErrorInfo(ref string LastErrorInfo);
        TrinityErrorInfo GetLastErrorInfo();
        /// <summary>
        /// The caller's reference is passed by ref so the manager can hand back the renderer; give
        /// the same reference to ReleaseClipRenderer.
        /// </summary>
        TRESULT GetClipRenderer(ref IRMClipRenderer clipRendererRef, bool isCustom, string adapterAssemblyInfo, string progID, string className);
        TRESULT ReleaseClipRenderer(ref IRMClipRenderer clipRendererRef);
        TRESULT SetTitleImage(string titleImageInfo);
        TRESULT SetPosterImage(string posterImageInfo);
        void GetStatus(ref string ClipMgrStatus);
        /// <summary>
        /// The new clip's ID comes back through clipID. CancelClipGeneration takes that ID.
        /// </summary>
        TRESULT CreateClip(string clipParameters, ref UInt32 clipID);
        TRESULT CreateAdvanceClip(string clipParameters, ref UInt32 clipID);
        
        TRESULT CancelClipGeneration(UInt32 clipID);
        /// <summary>
        /// Unlike CancelClipGeneration, this takes no clip ID.
        /// </summary>
        TRESULT GetProgress(out DateTime currentPosition, out Int32 progressPercentage);
        
    }
}
