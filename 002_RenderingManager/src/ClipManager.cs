/*
 * Hands out clip renderers for one clip manager ID, keeps a list of them, and cleans them up when
 * they are released or when the manager shuts down. GetClipRenderer builds either a
 * CustomClipRenderer from assembly, progID and class-name information or a plain ClipRenderer. It
 * gives each one the next value of a counter shared by all managers, plus this manager's ID, and
 * adds it to the list. ReleaseClipRenderer removes a renderer from the list and calls its Cleanup.
 * Initialize must receive a RenderingManager instance, because the interface reference is cast to
 * that class. Renderer failures are stored in a TrinityErrorInfo that GetLastErrorInfo returns as
 * an object or as an XML string.
 */
using System;
using System.Threading;

using System.Collections.Generic;
using Trinity.Runtime.Types;
using Trinity.Common.Types.ErrorTypes;

using Trinity.Utilities;

#pragma warning disable 0219
#pragma warning disable 0168
namespace Trinity.Services.RenderingManager
{
    internal class ClipManager:
        IRMClipManager
    {
        #region Member Variables

        /// <summary>
        /// Renderers handed out by GetClipRenderer and not yet released; set to null by Cleanup,
        /// after which new renderers are returned but no longer tracked.
        /// </summary>
        private List<IRMClipRenderer> m_ClipRendererList;
        private RenderingManager m_RenderingManager;
        private Thread m_ClipProcessorThread;
        private static uint ClipID=0;
        private bool bInProgress;
        private uint m_ClipMgrID;
        /// <summary>
        /// Static, so renderer IDs count up across every ClipManager instance: the first renderer
        /// gets 1. An ID is used up whenever a creation attempt gets past the argument check, even
        /// if the constructor then throws.
        /// </summary>
        private static uint m_ClipRendererIDCounter =0;
        #endregion

        #region Events
        public event RenderingManagerEvent OnClipGenerationStarted;
        public event RenderingManagerEvent OnClipGenerationDone;
        public event RenderingManagerEvent OnClipGenerationError;
        #endregion

        private short m_LogType = 3;

        /// <summary>
        /// Created with the object so GetLastErrorInfo has something to serialize before any
        /// failure is recorded.
        /// </summary>
        private TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        #region Constructor / Destructor

        public ClipManager(uint ClipMgrID)
        {
            m_ClipMgrID = ClipMgrID;
            m_ClipRendererList = new List<IRMClipRenderer>();        
        }
        
        /// <summary>
        /// Cleans up renderers still in the list when the manager is collected; after an explicit
        /// Cleanup the list is null and this does nothing.
        /// </summary>
        ~ClipManager()
        {
            Cleanup();
        }
        #endregion

        #region Interface member functions
        /*****************************************************
         * ClipManager Methods
         *****************************************************/
        public TRESULT Initialize(string initParameters,ref IRenderingManager renderingManager)
        {
            TRESULT tResult = TRESULT.TR_OK;

            // A null argument returns TR_ERROR_ARGUMENT before any state is set.
            if ((initParameters==null)||
                (renderingManager==null))
            {
                return TRESULT.TR_ERROR_ARGUMENT;
            }

            m_LogType = 3;

            // Throws InvalidCastException, which is not caught here, for any other
            // IRenderingManager implementation.
            m_RenderingManager = (RenderingManager)renderingManager;


            return tResult;
        }

        public void Cleanup()
        {
            try
            {
                if (m_ClipRendererList != null)
                {
                    System.Collections.IEnumerator enumerator = null;

                    enumerator = m_ClipRendererList.GetEnumerator();

                    if (enumerator != null)
                    {
                        // The counter only limits the number of passes; each pass moves the
                        // enumerator on once, so every entry is visited once, in list order.
                        for (int i = m_ClipRendererList.Count; i > 0; i--)
                        {
                            enumerator.MoveNext();

                            IRMClipRenderer clipRenderer = (IRMClipRenderer)enumerator.Current;

                            if (clipRenderer != null)
                            {
                                // Each entry is cast to CustomClipRenderer to reach its Cleanup.
                                CustomClipRenderer objClipRenderer = (CustomClipRenderer)clipRenderer;

                                objClipRenderer.Cleanup();
                                objClipRenderer = null;
                                clipRenderer = null;
                            }
                        }
                    }
                    m_ClipRendererList.Clear();
                    // Setting the list to null makes a second Cleanup, or the finalizer, skip this
                    // block.
                    m_ClipRendererList = null;
                }

            }
            catch (Exception ex)
            {
               
                throw ex;
            }
        }

        private void CreateClip(string clipParameters, string clipID)
        {
        }
        
        private void CreateAdvanceClip(string clipParameters, string clipID)
        {
        }

        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            // Returns false when no error object exists; otherwise returns the serializer's
            // result, with the XML written into LastErrorInfo.
            bool bResult = true;
            if (m_xmlObjLastErrorInfo != null)
            {
                bResult = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, ref LastErrorInfo);
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
            {
                return m_xmlObjLastErrorInfo;
            }
            return null;
        }

        public TRESULT GetClipRenderer(ref IRMClipRenderer clipRenderer, bool isCustom,
            string adapterAssemblyInfo, string progID, string className)
        {
            TRESULT tResult = TRESULT.TR_OK;

            try
            {
                // The caller must pass a null reference; a non-null one is rejected without using
                // up an ID.
                if (clipRenderer != null)
                {
                    return TRESULT.TR_ERROR_ARGUMENT;
                }

                m_ClipRendererIDCounter++;

                if (isCustom)
                {
                    clipRenderer = new CustomClipRenderer(m_ClipRendererIDCounter,m_ClipMgrID,
                                                            adapterAssemblyInfo, progID, className);
                }
                else
                {
                    clipRenderer = new ClipRenderer(m_ClipRendererIDCounter, m_ClipMgrID);
                }

                if (clipRenderer == null)
                {
                    return TRESULT.TR_ERROR_INTERNAL;
                }

                // If Cleanup has already run, the list is null, so the renderer is still returned
                // but nothing here tracks it.
                if (m_ClipRendererList != null)
                {
                    m_ClipRendererList.Add(clipRenderer);
                }

                return tResult;
            }
            catch (Exception ex)
            {
                // On failure the reference is reset to null, and the error is recorded for
                // GetLastErrorInfo.
                tResult = TRESULT.TR_EXCEPTION;
                clipRenderer = null;
                
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), 
                    "GetClipRenderer", (int)tResult, ex.Message);

                return tResult;
            }
        }

        public TRESULT ReleaseClipRenderer(ref IRMClipRenderer clipRenderer)
        {
            TRESULT tResult = TRESULT.TR_OK;

            try
            {
                // A null reference returns TR_OK and does nothing.
                if (clipRenderer != null)
                {
                    // Removed before cleanup so the manager's own Cleanup won't visit it again;
                    // List.Remove simply returns false for a renderer that isn't in the list.
                    m_ClipRendererList.Remove(clipRenderer);

                    CustomClipRenderer objClipRenderer = (CustomClipRenderer)clipRenderer;

                    // If the cast or Cleanup throws, the renderer has already left the list, the
                    // caller's reference stays set, and TR_EXCEPTION is returned.
                    objClipRenderer.Cleanup();
                    objClipRenderer = null;
                    clipRenderer = null;
                }

                return tResult;
            }
            catch (Exception ex)
            {
                tResult = TRESULT.TR_EXCEPTION;

                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), 
                    "ReleaseClipRenderer", (int)tResult, ex.Message);

                return tResult;
            }
        }

        public TRESULT SetTitleImage(string titleImageInfo)
        {
            TRESULT tResult = TRESULT.TR_OK;
            
            return tResult;
        }

        public TRESULT SetPosterImage(string posterImageInfo)
        {
            TRESULT tResult = TRESULT.TR_OK;

            return tResult;
        }

        public void GetStatus(ref string ClipMgrStatus)
        {
             
        }

        public TRESULT CreateClip(string clipParameters, ref uint clipID)
        {
            TRESULT tResult = TRESULT.TR_OK;

            return tResult;
        }

        public TRESULT CreateAdvanceClip(string clipParameters, ref uint clipID)
        {
            TRESULT tResult = TRESULT.TR_OK;

            return tResult;
        }
        public TRESULT CancelClipGeneration(uint clipID)
        {
            TRESULT tResult = TRESULT.TR_OK;

            return tResult;
        }
        public TRESULT GetProgress(out DateTime currentPosition, out int progressPercentage)
        {
            TRESULT tResult = TRESULT.TR_OK;

            currentPosition = new DateTime();
            progressPercentage = 0;

            return tResult;
        }
        #endregion
    }
}
#pragma warning restore 0219
#pragma warning restore 0168
