/*
 * Declares the contract for one clip export job. Callers start or cancel generation, poll
 * progress, and listen on OnRMClipWriterEvent. Title and poster images each carry an unsigned
 * 64-bit render time.
 */
using System;
using Trinity.Common.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    public interface IRMClipWriter
    {

        /// <summary>
        /// Evenet handler for clip write event.
        /// </summary>
        event RenderingManagerEvent OnRMClipWriterEvent;
        bool GetLastErrorInfo(ref string LastErrorInfo);

        uint GetID();

        bool IsCustomClipWriter();
        TRESULT StartClipGeneration();
        TRESULT CancelClipGeneration();

        TRESULT SetTitleImage(string titleImageInfo, ulong timeToRender);
        TRESULT SetPosterImage(string posterImageInfo, ulong timeToRender);
        TRESULT GetProgress(out DateTime currentPosition, out Int32 progressPercentage);
        /// <summary>
        /// RefID holds a StreamDeviceKey that callers can both read and replace.
        /// </summary>
        StreamDeviceKey RefID
        {
            get;
            set;
        }
    }
}
