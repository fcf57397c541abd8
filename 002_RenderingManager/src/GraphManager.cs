using System;
using System.Collections;
using Trinity.Runtime;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.Utilities;
using Trinity.Common;
using Trinity.Common.Types.ErrorTypes;

namespace Trinity.Services.RenderingManager
{
    ///////////////////////////////////////////////////////////////////////////
    // Class:       GraphManager
    // Purpose :    Singleton Graph Manager
    // Note :       This is dispatcher for all devcie renderers and clip
    //              renderers. This does not perform any direct Trinity
    //              operations. Higher granularity Trinity operations are
    //              implemented by responsible renderers. With such use of 
    //              polymorphism, this has great scope to extend itself for 
    //              whole family of devices and clip renderers.
    ///////////////////////////////////////////////////////////////////////////
    internal sealed class GraphManager
    {
        /// <summary>
        /// Singleton graph mgr instance
        /// </summary>
        private static readonly GraphManager graphMgrInstance = new GraphManager();

        /// <summary>
        /// Counter to generate unique Device ID      
        /// </summary>
        public static uint m_DeviceRendererID = 0;

        /// <summary>
        /// Collection to hold Renderer's objects 
        /// </summary>
        private System.Collections.Generic.IList<IRMRenderer> m_DeviceRendererList;

        /// <summary>
        /// Collection to hold Clip Renderer's objects 
        /// </summary>
        private System.Collections.Generic.IList<IRMClipRenderer> m_ClipRendererList;

        /// <summary>
        /// logger object 
        /// </summary>
        private ITrinityLogger m_Logger;

        /// <summary>
        /// Counter to generate unique Clip Renderer ID      
        /// </summary>
        private uint m_ClipRendererID;

        /// <summary>
        /// Defines a callback function pointer for GraphManagerEvent
        /// </summary>
        /// <param name="eventMessage">
        /// string in which error message is sent
        /// </param>
        /// Roles and responsibilities:
        ///		i. defines a GraphManagerEvent callback function pointer
        ///     ii. defines parameters and returns type for GraphManagerEvent
        ///         callback function.
        public delegate void GraphManagerEvent(string eventMessage);

        /// <summary>
        /// Declares a event of type GraphManagerEvent
        /// </summary>
        /// Roles and Responsibilities:
        /// i. Forms a interface between GraphManager class and Top Level
        ///     Rendering Object.
        /// ii. Top Level Rendering Object will subscribe this event.
        public event GraphManagerEvent OnGraphManagerError;

        /// <summary>
        /// Gmp instance
        /// </summary>
        public static GraphManager Instance
        {
            // The instance is built once by the static field initializer, so every caller shares
            // the same lists, ID counters and lock.
            get { return graphMgrInstance; }
        }

        TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        
        /// <summary>
        /// Guards both renderer lists and both ID counters. Log calls sit outside the lock, so log
        /// lines from concurrent callers may interleave.
        /// </summary>
        object lockThis = new object();

        //////////////////////////////////////////////////////////////////////
        // Function: GraphManager
        // Purpose:  Constructor
        // In:       void
        // Out:      
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        private GraphManager()
        {

            // Both lists start empty. Cleanup sets them to null, and after that the Get methods
            // still return new renderers but no longer track them.
            m_DeviceRendererList = new System.Collections.Generic.List<IRMRenderer>();
            m_ClipRendererList = new System.Collections.Generic.List<IRMClipRenderer>();

            //create a trinity logger instance
            m_Logger = new TrinityLogger();
            // ToString is not overridden here, so the logger is initialized with the full type
            // name of this class.
            m_Logger.Initialize(this.ToString());
        }

        //////////////////////////////////////////////////////////////////////
        // Function: ~GraphManager
        // Purpose:  Destructor
        // In:       void
        // Out:
        // Changes :
        /////////////////////////////////////////////////////////////////////
        ~GraphManager()
        {
            // Cleanup can run more than once. A later call finds both lists and the logger already
            // null and skips every step.
            Cleanup();
        }

        //////////////////////////////////////////////////////////////////////
        // Function: Log 
        // Purpose:  Log to a logger
        // In:       strFunName - Name of the function.
        //           sLogType - Type of Log like Error, Info, Warning and
        //           message.
        //           strLogMsg - Log message
        // Out: 
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType,
                                string strLogMsg)
        {
            // The logger is null after Cleanup, so from then on every Log call does nothing.
            if (m_Logger != null)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg);
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: GetLastErrorInfo
        // Purpose:  Get last Error Information 
        // In:       void
        // Out:      Error Information
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public Trinity.Common.Types.ErrorTypes.TrinityErrorInfo GetLastErrorInfo()
        {
			// Returns the shared instance rather than a copy, so callers see later changes to it.
			if(m_xmlObjLastErrorInfo != null)
	            return m_xmlObjLastErrorInfo;
			
			return null;
        }

        //////////////////////////////////////////////////////////////////////
        // Function: Cleanup
        // Purpose:  Cleanup all the objects
        // In:       void
        // Out:      void
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public void Cleanup()
        {
            Log("Cleanup", TRINITY_LOG_TYPE.LOGINFO,
                            "GraphManager Final Cleanup");

            // The lock covers the whole try/catch statement that follows it.
            lock (lockThis)
            try
            {
                //cleanup all device renderers  
                if (m_DeviceRendererList != null)
                {
                    //Get an Iterator i/f
                    System.Collections.IEnumerator Enum = null;
                    // The live list is enumerated here because nothing is removed during the loop.
                    // Removing an item would invalidate the enumerator.
                    Enum = m_DeviceRendererList.GetEnumerator();
                    if (Enum != null)
                    {
                        // The count is read once, so the loop calls MoveNext exactly once for each
                        // stored renderer.
                        int nRendererCount = this.m_DeviceRendererList.Count;
                        for (; nRendererCount > 0; nRendererCount--)
                        {
                            Enum.MoveNext();
                            // Only GetDeviceRenderer adds to this list, and it always adds a
                            // DeviceRenderer, so this cast holds. Any other IRMRenderer would
                            // throw InvalidCastException.
                            DeviceRenderer Renderer = (DeviceRenderer) Enum.Current;
                            if (Renderer != null)
                            {
                                Renderer.Cleanup();

                                Renderer = null;
                            }
                        }//for
                    }//if Enum

                    // Clear runs before the list is set to null. Later CleanupDeviceRenderers and
                    // ReleaseDeviceRenderer calls then skip the list entirely.
                    this.m_DeviceRendererList.Clear();
                    this.m_DeviceRendererList = null;
                }//if renderer

                //cleanup all clip renderers      
                if (m_ClipRendererList != null)
                {
                    //Get an Iterator interface
                    System.Collections.IEnumerator Enum = null;
                    Enum = m_ClipRendererList.GetEnumerator();
                    if (Enum != null)
                    {
                        int nClipRendererCount = this.m_ClipRendererList.Count;
                        for (; nClipRendererCount > 0; nClipRendererCount--)
                        {
                            Enum.MoveNext();
                            // Only GetClipRenderer adds to this list, and it always adds a
                            // ClipRenderer.
                            ClipRenderer cRend = (ClipRenderer) Enum.Current;
                            if (cRend != null)
                            {
                                cRend.Cleanup();

                                cRend = null;
                            }
                        }//for
                    }//if Enum

                    this.m_ClipRendererList.Clear();
                    this.m_ClipRendererList = null;
                }//if cliprgrar

                //cleanup Logger
                if (m_Logger != null)
                {
                    // The logger is cleaned up last so the renderer cleanup above can still log
                    // through it.
                    m_Logger.Cleanup();
                    m_Logger = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: CleanupDeviceRenderers
        // Purpose:  Cleanup individual device renderer objects based on 
        //              Device ID.
        // In:       Device ID for which Device Renderer is to be cleaned up.
        // Out: 
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public void CleanupDeviceRenderers(uint DeviceID)
        {
            Log("CleanupDeviceRenderers", TRINITY_LOG_TYPE.LOGINFO,
                "Device ID: " + DeviceID);

            lock (lockThis)
            {
                try
                {
                    if (m_DeviceRendererList != null)
                    {
                        //Get an Iterator over a snapshot, as matches are removed from the list
                        System.Collections.IEnumerator Enum = null;
                        // The loop walks a copy while Remove changes the live list. Enumerating
                        // the live list would throw on the next MoveNext after a removal.
                        Enum = new System.Collections.Generic.List<IRMRenderer>(m_DeviceRendererList).GetEnumerator();
                        if (Enum != null)
                        {
                            // The count is read from the live list before any removal, so it
                            // equals the length of the copy. For example, with 3 renderers and 2
                            // matches the loop still runs 3 times.
                            int nRendererCount = this.m_DeviceRendererList.Count;
                            for (; nRendererCount > 0; nRendererCount--)
                            {
                                Enum.MoveNext();
                                DeviceRenderer DevRend =
                                    (DeviceRenderer)Enum.Current;
                                if (DevRend != null)
                                {
                                    // Every renderer with this DeviceID is cleaned up and removed,
                                    // not just the first one.
                                    if(DevRend.DeviceID == DeviceID)
                                    {
                                        // Cleanup runs before Remove. If Cleanup throws, this
                                        // renderer stays in the list and the matches after it are
                                        // not processed.
                                        DevRend.Cleanup();

                                        //remove the objects from m_DeviceRendererList
                                        this.m_DeviceRendererList.Remove(DevRend);
                                        
                                        DevRend = null;
                                    }
                                }
                            }//for
                        }//if Enum
                    }
                    Log("CleanupDeviceRenderers", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving CleanupDeviceRenderers");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: CleanupClipRenderers
        // Purpose:  Cleanup individual clip renderer objects based on Clip
        //              Manager ID.
        // In:       Clip Manager ID for which Clip Renderers are to be 
        //              cleaned up.
        // Out: 
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public void CleanupClipRenderers(uint ClipMgrID)
        {
            Log("CleanupClipRenderers", TRINITY_LOG_TYPE.LOGINFO,
                "Clip Manager ID: " + ClipMgrID);

            lock (lockThis)
            {

                try
                {
                    if (m_ClipRendererList != null)
                    {
                        //Get an Iterator over a snapshot, as matches are removed from the list
                        System.Collections.IEnumerator Enum = null;
                        // Copies the list for the same reason as in CleanupDeviceRenderers:
                        // matches are removed from the live list during the loop.
                        Enum = new System.Collections.Generic.List<IRMClipRenderer>(m_ClipRendererList).GetEnumerator();
                        if (Enum != null)
                        {
                            int nRendererCount = m_ClipRendererList.Count;
                            for (; nRendererCount > 0; nRendererCount--)
                            {
                                Enum.MoveNext();
                                ClipRenderer ClipRend =
                                    (ClipRenderer)Enum.Current;
                                if (ClipRend != null)
                                {
                                    // Removes every clip renderer that belongs to this clip
                                    // manager.
                                    if (ClipRend.ClipMgrID == ClipMgrID)
                                    {
                                        ClipRend.Cleanup();

                                        //remove the objects from m_ClipRendererList
                                        this.m_ClipRendererList.Remove(ClipRend);

                                        ClipRend = null;
                                    }
                                }
                            }//for
                        }//if Enum
                    }
                    Log("CleanupClipRenderers", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving CleanupClipRenderers");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: GetClipRenderer
        // Purpose:  Create Clip Renderer object and return to caller.
        // In:       ClipMgrID - Clip Manager ID
        // Out: 
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public TRESULT GetClipRenderer(ref IRMClipRenderer clipRenderer, uint ClipMgrID)
        {
            Log("GetClipRenderer", TRINITY_LOG_TYPE.LOGINFO,
                "Inside GetClipRenderer. Called by Clip Manager ID " + ClipMgrID);
            
            TRESULT TRes = TRESULT.TR_OK;

            lock (lockThis)
            {
                try
                {
                    // The counter goes up before the renderer is built, so the first clip renderer
                    // gets ID 1 and the second gets ID 2. The arithmetic is unchecked by default,
                    // so after 4294967295 the ID wraps to 0.
                    m_ClipRendererID++;
                    // Also assigns the caller's variable through ref. The same object is then
                    // stored in the list when the list still exists.
                    clipRenderer = new ClipRenderer(m_ClipRendererID, ClipMgrID);
                    if (clipRenderer == null)
                    {
                        return TRESULT.TR_OUT_OF_MEMORY;
                    }
                    // The list is null only after Cleanup. The caller still receives the renderer.
                    if (m_ClipRendererList != null)
                        m_ClipRendererList.Add(clipRenderer);
                    
                    Log("GetClipRenderer", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving GetClipRenderer");
                    return TRes;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: ReleaseClipRenderer
        // Purpose:  Release the clip renderer objects by calling clip
        //              renderer's cleanup function.
        // In:       Clip Renderer object to be cleaned up..
        // Out:      
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public TRESULT ReleaseClipRenderer(ref IRMClipRenderer clipRenderer)
        {
            Log("ReleaseClipRenderer", TRINITY_LOG_TYPE.LOGINFO,
                "Inside Release Clip Renderer");

            TRESULT TRes = TRESULT.TR_OK;

            lock (lockThis)
            {
                try
                {
                    if (clipRenderer != null)
                    {
                        // Throws InvalidCastException for any IRMClipRenderer that is not a
                        // ClipRenderer. The exception is rethrown and the list is left unchanged.
                        ClipRenderer cRend = (ClipRenderer)clipRenderer;

                        //cleanup the object
                        cRend.Cleanup();

                        //remove the object from the list
                        if (m_ClipRendererList != null)
                            this.m_ClipRendererList.Remove(clipRenderer);

                        cRend = null;
                        // The parameter is passed by ref, so this clears the caller's variable as
                        // well.
                        clipRenderer = null;
                    }

                    Log("ReleaseClipRenderer", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving ReleaseClipRenderer");
                    return TRes;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        //////////////////////////////////////////////////////////////////////
        // Function: GetDeviceRenderer
        // Purpose:  Create Device Renderer object and return to caller.
        // In:       DeviceID - Device ID
        // Out: 
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public TRESULT GetDeviceRenderer(ref IRMRenderer Renderer, uint DeviceID)
        {
            Log("GetDeviceRenderer", TRINITY_LOG_TYPE.LOGINFO,
                "Inside GetDeviceRenderer by Device ID: " + DeviceID);
            
            TRESULT TRes = TRESULT.TR_OK;

            lock (lockThis)
            {
                try
                {
                    // This counter is public and static, so code outside this class can change it.
                    // The next device renderer gets the current value plus one, and the value
                    // wraps to 0 after 4294967295.
                    m_DeviceRendererID++;
                    // DeviceID identifies the device. The generated counter value separately
                    // identifies this renderer, and several renderers can share one DeviceID.
                    Renderer = new DeviceRenderer(m_DeviceRendererID, DeviceID);
                    if (Renderer == null)
                    {
                        return TRESULT.TR_OUT_OF_MEMORY;
                    }
                    if (m_DeviceRendererList != null)
                        m_DeviceRendererList.Add(Renderer);

                    Log("GetDeviceRenderer", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving GetDeviceRenderer");
                    return TRes;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Function: ReleaseDeviceRenderer
        // Purpose:  Release the device renderer objects by calling device
        //              renderer's cleanup function.
        // In:       Renderer - Device Renderer object to be cleaned up.
        // Out:      
        // Changes : 
        /////////////////////////////////////////////////////////////////////
        public TRESULT ReleaseDeviceRenderer(ref IRMRenderer Renderer)
        {
            Log("ReleaseDeviceRenderer", TRINITY_LOG_TYPE.LOGINFO,
                "Inside Release Device Renderer");

            TRESULT TRes = TRESULT.TR_OK;

            lock (lockThis)
            {
                try
                {
                    if (Renderer != null)
                    {
                        // Throws InvalidCastException for any IRMRenderer that is not a
                        // DeviceRenderer. The exception is rethrown before anything is cleaned up.
                        DeviceRenderer Rend = (DeviceRenderer)Renderer;

                        //cleanup the object
                        Rend.Cleanup();

                        //remove the from ObjectList
                        if (m_DeviceRendererList != null)
                            this.m_DeviceRendererList.Remove(Renderer);

                        Rend = null;
                        // Clears the caller's variable through ref. A null Renderer is accepted
                        // and the method still returns TR_OK.
                        Renderer = null;
                    }

                    Log("ReleaseDeviceRenderer", TRINITY_LOG_TYPE.LOGINFO,
                                                "Leaving ReleaseDeviceRenderer");
                    return TRes;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
