using System;
using System.Runtime.InteropServices;
using Trinity.Utilities;
using Trinity.ServiceAgent.Types;
using Trinity.ServiceAgent.Types.XML;
using TrinityDirectXClipAdaptorLib;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using System.Reflection;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Forwards each rendering call to an ICustomClipRenderer adapter, loaded from an assembly by
    /// reflection or supplied by a subclass. Every forwarding method follows the same rule: with no
    /// adapter it returns TR_E_OBJECT. If the adapter throws, it records the exception as the last
    /// error and returns TR_E_FAIL. Otherwise it returns the adapter's result unchanged.
    /// </summary>
    class CustomClipRenderer : IRMClipRenderer
    {
        ICustomClipRenderer m_CustomClipRendererAdapter;

        uint m_RendererID;

        uint m_ClipMgrID;

        uint m_RendererEventID;

        /// <summary>
        /// Set only by Initialize. It stays null until a call succeeds, and both event paths read
        /// it.
        /// </summary>
        ClipRendererInitParameters m_ClipRendererparams;

        short m_LogType = 3;

        /// <summary>
        /// Starts non-null and holds only the most recent caught exception. Each failure overwrites
        /// the previous one, and nothing here clears it after a later call succeeds.
        /// </summary>
        TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();

        public uint RendererID
        {
            get
            {
                return m_RendererID;
            }
        }

        public uint ClipMgrID
        {
            get
            {
                return m_ClipMgrID;
            }

        }

        public event RenderingManagerEvent OnClipRendererEvent;


        public CustomClipRenderer(uint RendererID, uint ClipMgrID, string adapterAssemblyInfo, string progID, string className)
        {
            m_RendererID = RendererID;
            m_ClipMgrID = ClipMgrID;

            try
            {
                Assembly assembly = Assembly.LoadFrom(adapterAssemblyInfo);

                if (assembly == null)
                {
                    return;
                }

                // With throwOnError false, an unknown class name returns null instead of throwing.
                // Activator.CreateInstance then throws on the null type and the catch below
                // handles it.
                Type type = assembly.GetType(className, false);

                // If the type does not implement ICustomClipRenderer, the cast throws. In every
                // failure case the adapter stays null, so every later call returns TR_E_OBJECT,
                // and the cause is kept in the last error info.
                m_CustomClipRendererAdapter = (ICustomClipRenderer)Activator.CreateInstance(type);
            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "CustomClipRenderer", (int)TRESULT.TR_E_FAIL, Ex.Message, 1, adapterAssemblyInfo);
            }
        }
        /// <summary>
        /// Lets a subclass supply the adapter directly instead of loading it by reflection. This
        /// instance then owns the adapter: Cleanup and the finalizer unsubscribe from it and
        /// release it.
        /// </summary>
        protected CustomClipRenderer(uint RendererID, uint ClipMgrID, ICustomClipRenderer clipRendererAdapter)
        {
            m_RendererID = RendererID;
            m_ClipMgrID = ClipMgrID;
            m_CustomClipRendererAdapter = clipRendererAdapter;
        }

        /// <summary>
        /// Runs Cleanup on the finalizer thread if the owner never called it. Cleanup catches every
        /// exception, so finalization never throws from here.
        /// </summary>
        ~CustomClipRenderer()
        {
            Cleanup();
        }

        public void Cleanup()
        {
            try
            {

                if (m_CustomClipRendererAdapter != null)
                {
                    // Unsubscribe before releasing the COM object, since removal goes through the
                    // adapter reference. A new delegate to the same method on the same target
                    // compares equal, so this removes the handler added in Initialize.
                    m_CustomClipRendererAdapter.OnClipRendererEvent -= new RenderingEvent(m_CustomClipRendererAdapter_OnClipRendererEvent);
                    Marshal.ReleaseComObject(m_CustomClipRendererAdapter);
                    // Clearing the field lets Cleanup run more than once, whether called
                    // explicitly or from the finalizer. A second run sees null and does nothing.
                    m_CustomClipRendererAdapter = null;
                }
            }
            catch (Exception Ex)
            {

                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Cleanup", (int)TRESULT.TR_E_FAIL, Ex.Message);
            }
        }

        internal _ColorCorrection FormatColorCorrectionParams(string strColorParams)
        {
            //Deserialixe strColorParams
            ColorCorrectionParameters objColorCorrectionParam = (ColorCorrectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(strColorParams, typeof(ColorCorrectionParameters));

            _ColorCorrection colorCorrectionParams = new _ColorCorrection();

            // Convert.ToInt32 maps true to 1 and false to 0 for the integer flag fields the
            // adapter structure expects.
            colorCorrectionParams.bBlur = Convert.ToInt32(objColorCorrectionParam.blur);
            colorCorrectionParams.bSharpness = Convert.ToInt32(objColorCorrectionParam.sharpen);
            colorCorrectionParams.nBrightness = objColorCorrectionParam.brightness;
            colorCorrectionParams.nContrast = objColorCorrectionParam.contrast;
            colorCorrectionParams.nHue = objColorCorrectionParam.hue;
            colorCorrectionParams.nSaturation = objColorCorrectionParam.saturation;
            colorCorrectionParams.bDeinterlacingFlag = Convert.ToInt32(objColorCorrectionParam.deinterlace);
            colorCorrectionParams.nDeinterOption = objColorCorrectionParam.deinterlaceType;

            colorCorrectionParams.RoiRect = new _NormalizedRect();

            // Without an ROI, RoiRect keeps the default values of a newly created _NormalizedRect.
            if (objColorCorrectionParam.ROI != null)
            {
                colorCorrectionParams.RoiRect.fLeft = objColorCorrectionParam.ROI.fLeft;
                colorCorrectionParams.RoiRect.fTop = objColorCorrectionParam.ROI.fTop;
                // The incoming ROI holds edges, while _NormalizedRect holds a size. For example,
                // top 0.2 and bottom 0.7 give fHeight 0.5. No absolute value is taken, so a bottom
                // edge above the top gives a negative height.
                colorCorrectionParams.RoiRect.fHeight = objColorCorrectionParam.ROI.fBottom - objColorCorrectionParam.ROI.fTop;
                colorCorrectionParams.RoiRect.fWidth = objColorCorrectionParam.ROI.fRight - objColorCorrectionParam.ROI.fLeft;
            }

            colorCorrectionParams.bEnable = Convert.ToInt32(objColorCorrectionParam.enable);
            colorCorrectionParams.bReset = Convert.ToInt32(objColorCorrectionParam.reset);

            return colorCorrectionParams;
        }

        internal _DigitalPTZConfiguration FormatPTZParams(DigitalPTZConfiguration ptzParams)
        {
            try
            {
                _DigitalPTZConfiguration digitalPTZConfigParams = new _DigitalPTZConfiguration();
                digitalPTZConfigParams.ptzOperation = ptzParams.ptzOperation;

                // Only zoom carries a rectangle. For other operations normalizedRect is left
                // unset.
                if (ptzParams.ptzOperation == enumPTZOperation.eZOOM)
                {
                    digitalPTZConfigParams.normalizedRect = new _NormalizedRect();
                    digitalPTZConfigParams.normalizedRect.fLeft = ptzParams.normalizedRect.left;
                    digitalPTZConfigParams.normalizedRect.fTop = ptzParams.normalizedRect.top;
                    // Edges become a size here too. For example, left 0.1 and right 0.4 give
                    // fWidth 0.3.
                    digitalPTZConfigParams.normalizedRect.fHeight = ptzParams.normalizedRect.bottom - ptzParams.normalizedRect.top;
                    digitalPTZConfigParams.normalizedRect.fWidth = ptzParams.normalizedRect.right - ptzParams.normalizedRect.left;
                }
                digitalPTZConfigParams.nSpeed = (int)ptzParams.nSpeed;
                return digitalPTZConfigParams;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }


        //Get the Last Error info message
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            bool bResult = true;
            // Returns false when there is no error object; otherwise it returns the serializer's
            // result, with the XML written into LastErrorInfo.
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

        //Get the Last Error info
        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
            {
                return m_xmlObjLastErrorInfo;
            }
            else
            {
                return null;
            }
        }

        //Set the rendering Event ID
        public void SetClipEventId(uint clipRendererID)
        {
            m_RendererEventID = clipRendererID;
        }

        public TRESULT GetCapabilities(ref string strCapabilities)
        {

            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                // This null check is the same in every forwarding method below. It covers a failed
                // constructor and an instance after Cleanup.
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.GetCapabilities(ref strCapabilities);

                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetCapabilities", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        public TRESULT Initialize(string strClipRendererInitParams)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // Parse the parameters before the adapter sees them, and keep them for later:
                // event forwarding reads the display window handle from this object. The adapter
                // still receives the raw XML string, not the parsed object.
                m_ClipRendererparams =
                        (ClipRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(strClipRendererInitParams, typeof(ClipRendererInitParameters));

                bool bSuccess = false;
                if (m_ClipRendererparams != null)
                {
                    trResult = m_CustomClipRendererAdapter.Initialize(strClipRendererInitParams);
                    if (trResult == TRESULT.TR_OK)
                    {
                        bSuccess = true;
                    }
                }
                // A string that does not parse and an adapter result other than TR_OK both end up
                // here. Both report TR_E_ADAPTER, so the adapter's own result code is not
                // returned.
                if (!bSuccess)
                {
                    return TRESULT.TR_E_ADAPTER;
                }

                //Hook up to the Renderer Event.
                m_CustomClipRendererAdapter.OnClipRendererEvent += new RenderingEvent(m_CustomClipRendererAdapter_OnClipRendererEvent);
                return trResult;

            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Initialize", (int)trResult, Ex.Message, 1, strClipRendererInitParams);

                return trResult;
            }
        }

        void m_CustomClipRendererAdapter_OnClipRendererEvent(string eventMessage)
        {
            try
            {

                if (OnClipRendererEvent != null)
                {

                    // Deserialize only when someone is listening. With no subscribers the
                    // adapter's message is never parsed.
                    RenderingEventMsg objRenderingEvent =
                        (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(eventMessage, typeof(RenderingEventMsg));

                    // Build a new message instead of passing the adapter's one on. The source IDs
                    // identify this renderer and its clip manager, and eventParam2 carries the
                    // display window handle. Only eventId, type, message and eventParam1 come from
                    // the adapter; any other field it set is dropped.
                    RenderingEventMsg objEventMessage = new RenderingEventMsg();
                    objEventMessage.sourceID = m_RendererID;
                    objEventMessage.sourceParentID = m_ClipMgrID;
                    objEventMessage.eventParam2 = Convert.ToString(m_ClipRendererparams.displayWindowHandle);
                    objEventMessage.eventId = objRenderingEvent.eventId;
                    objEventMessage.type = objRenderingEvent.type;
                    objEventMessage.message = objRenderingEvent.message;
                    objEventMessage.eventParam1 = objRenderingEvent.eventParam1;

                    string strRenderingEvent = "";
                    TrinityXmlSerializeHelper.SerializeToXmlString(objEventMessage, ref strRenderingEvent);

                    OnClipRendererEvent(strRenderingEvent);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Play the clip
        /// </summary>
        /// <returns></returns>
        public TRESULT Play()
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.Play();
                return trResult;

            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Play", (int)trResult, Ex.Message);
                return trResult;
            }
        }

        /// <summary>
        /// Pause the clip
        /// </summary>
        /// <returns></returns>
        public TRESULT Pause()
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.Pause();
                return trResult;

            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Pause", (int)trResult, Ex.Message);
                return trResult;
            }
        }

        /// <summary>
        /// Stop the clip
        /// </summary>
        /// <returns></returns>
        public TRESULT Stop()
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.Stop();
                return trResult;

            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Stop", (int)trResult, Ex.Message);
                return trResult;
            }
        }

        /// <summary>
        /// Perform digital pan, tilt, zoom(ptz), rotate operations on the clip. Rotate and PTZ cannot be performed on the clip at the same time.
        /// </summary>
        /// <param name="ptzParams">object containing the digital ptz parameters</param>
        /// <returns></returns>
        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // The managed configuration goes to the adapter directly; FormatPTZParams is not
                // used on this path.
                trResult = m_CustomClipRendererAdapter.PerformDigitalPTZ(ptzParams);
                return trResult;
            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "PerformDigitalPTZ", (int)trResult, Ex.Message, 1, ptzParams.ptzOperation);
                return trResult;
            }
        }

        /// <summary>
        /// Change color params of the playing clip
        /// </summary>
        /// <param name="ColorCorrectionParams">By default, color correction is disabled. User needs to call PerformColorCorrection() to configure the color correction parameters and the optional bEnable and sharpen attributes to enable color correction.</param>
        /// <returns></returns>
        public TRESULT PerformColorCorrection(string ColorCorrectionParams)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // The XML string goes to the adapter unchanged; FormatColorCorrectionParams is not
                // used on this path.
                trResult = m_CustomClipRendererAdapter.PerformColorCorrection(ColorCorrectionParams);
                return trResult;
            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "ColorCorrectionParams", (int)trResult, Ex.Message, 1, ColorCorrectionParams);
                return trResult;
            }
        }

        /// <summary>
        /// Perform flip operation on the clip while playing
        /// </summary>
        /// <returns></returns>
        public TRESULT FlipView()
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.FlipView();
                return trResult;
            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Flip", (int)trResult, Ex.Message);
                return trResult;
            }
        }

        /// <summary>
        /// Perform mirror operation on the clip while playing
        /// </summary>
        /// <returns></returns>
        public TRESULT MirrorView()
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.MirrorView();
                return trResult;
            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Mirror", (int)trResult, Ex.Message);
                return trResult;
            }
        }

        /// <summary>
        /// Gets the current frame
        /// </summary>
        /// <param name="image"></param>
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                // C# requires the out parameter to be assigned on every path, so each failure path
                // sets image to null before returning.
                if (m_CustomClipRendererAdapter == null)
                {
                    image = null;
                    return TRESULT.TR_E_OBJECT;
                }

                trResult = m_CustomClipRendererAdapter.GetCurrentFrame(out image);

                return trResult;
            }
            catch (Exception Ex)
            {
                trResult = TRESULT.TR_E_FAIL;
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetCurrentFrame", (int)trResult, Ex.Message);
                image = null;
                return trResult;
            }
        }

        /// <summary>
        /// Saving the current frame is not supported by this renderer
        /// </summary>
        /// <param name="filePath">File name of the image file</param>
        /// <param name="imageFormat">Image file format</param>
        public TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat)
        {

            TRESULT trResult = TRESULT.TR_OK;

            trResult = TRESULT.TR_E_NOTIMPL;
            return trResult;
        }

        /// <summary>
        /// Force a refresh on the screen
        /// </summary>
        public TRESULT RefreshVideoWindow()
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.RefreshVideoWindow();
                return trResult;
            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "RefreshVideoWindow", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Step forward/backward the clip by # of frames.
        /// Note you can step forward/backward the clip at any time (both pause and play mode)
        /// </summary>
        /// <param name="nOffset">Number of frames to forward/backward</param>
        public TRESULT Step(uint nOffset)
        {

            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.Step(nOffset);
                return trResult;
            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Step", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Sets the clip rendering loop mode, true for play in a loop, false for non-loop (default).
        /// </summary>
        /// <param name="bPlayInLoop"></param>
        public TRESULT Loop(bool bPlayInLoop)
        {

            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.Loop(bPlayInLoop);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Loop", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Returns true if is playing the clip in a loop, false otherwise
        /// </summary>
        public bool IsLooping()
        {
            // False is returned both when the adapter reports false and when there is no adapter
            // or it throws. Use GetLastErrorInfo to tell a failure apart from a genuine false.
            bool bRet = false;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return bRet;

                bRet = m_CustomClipRendererAdapter.IsLooping();
                return bRet;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "IsLooping", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Returns true if the normalized source rectangle has been changed
        /// </summary>
        public bool IsZoomed()
        {
            // As with IsLooping, false also stands for no adapter or an adapter exception.
            bool bRet = false;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return bRet;

                bRet = m_CustomClipRendererAdapter.IsZoomed();
                return bRet;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "IsZoomed", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Jump the clip to a specific position.
        /// Note that you can set the clip position at anytime (both pause and play mode)
        /// </summary>
        /// <param name="nPosition">Percentage position of the clip(that is committed by PostRender() in update mode). The parameter equals to: 0.0~1.0 </param>
        public TRESULT SetPlayPosition(float nPosition)
        {

            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.SetPlayPosition(nPosition);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "SetPlayPosition", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }


        /// <summary>
        /// Draw a text in the specified style atop the VidMgr window, the text can be dynamically modified by the subsequent 
        /// calls of ModifyText() method, also it can be hidden or shown by RemoveText() or TextOverlay() method.
        /// NOTE: if the clip is playing, GDI text operation will be done at the next PostRender()
        /// </summary>
        /// <param name="textProp">Struct of the text property</param>
        /// <param name="textID">ID of this text object will be returned</param>
        public TRESULT DrawText(TextProperty textProp, out uint textID)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                {
                    textID = 0;
                    return TRESULT.TR_E_OBJECT;
                }

                _TextProperty _textprop = new _TextProperty();

                _textprop.Color = textProp.Color;
                _textprop.DisplayFlag = (short)Convert.ToInt32(textProp.bShow);
                _textprop.Fontname = textProp.Fontname;
                _textprop.FontSize = textProp.FontSize;
                _textprop.PosX = textProp.PosX;
                _textprop.PosY = textProp.PosY;
                _textprop.Text = textProp.Text;
                _textprop.FontStyle = textProp.FontStyle;

                _textprop.bFill = (short)Convert.ToInt32(textProp.bFill);
                _textprop.eGdiObject = textProp.eGdiObject;
                _textprop.eGeomType = textProp.eGeomType;
                _textprop.rRect.fLeft = textProp.rRect.left;
                _textprop.rRect.fTop = textProp.rRect.top;
                _textprop.rRect.fHeight = Math.Abs(textProp.rRect.bottom - textProp.rRect.top);
                _textprop.rRect.fWidth = Math.Abs(textProp.rRect.right - textProp.rRect.left);

                ushort textIDout = 0;

                //Since there is no textID returned
                textID = textIDout;
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "DrawText", (int)TRESULT.TR_E_FAIL, Ex.Message);
                textID = 0;

                //Since there is no textID returned
                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Modify the text's color, display flags and the exact text displayed atop the VidMgr window
        /// </summary>
        /// <param name="textID">The text object ID returned by DrawText()</param>
        /// <param name="textProp">Struct of the text property</param>
        public TRESULT ModifyText(uint textID, TextProperty textProp)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                bool bSuccess = false;

                _TextProperty _textprop = new _TextProperty();

                _textprop.Color = textProp.Color;
                _textprop.DisplayFlag = (short)Convert.ToInt32(textProp.bShow);
                _textprop.Fontname = textProp.Fontname;
                _textprop.FontSize = textProp.FontSize;
                _textprop.PosX = textProp.PosX;
                _textprop.PosY = textProp.PosY;
                _textprop.Text = textProp.Text;
                _textprop.FontStyle = textProp.FontStyle;

                _textprop.bFill = (short)Convert.ToInt32(textProp.bFill);
                _textprop.eGdiObject = textProp.eGdiObject;
                _textprop.eGeomType = textProp.eGeomType;
                _textprop.rRect.fLeft = textProp.rRect.left;
                _textprop.rRect.fTop = textProp.rRect.top;
                _textprop.rRect.fHeight = Math.Abs(textProp.rRect.bottom - textProp.rRect.top);
                _textprop.rRect.fWidth = Math.Abs(textProp.rRect.right - textProp.rRect.left);

                if (!bSuccess)
                {
                    trResult = TRESULT.TR_E_OBJECT;
                }
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "ModifyText", (int)TRESULT.TR_E_FAIL, Ex.Message);
                return TRESULT.TR_E_FAIL;
            }
        }


        /// <summary>
        /// Remove a text object from the text list, after calling this method, the text object will not be displayed in the near future dwe to not being rendered anymore
        /// </summary>
        /// <param name="textID">The text object ID returned by DrawText()</param>
        public TRESULT RemoveText(uint textID)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                bool bSuccess = false;

                trResult = m_CustomClipRendererAdapter.RemoveText(textID);
                if (trResult == TRESULT.TR_OK)
                {
                    bSuccess = true;
                }

                // Any adapter result other than TR_OK is reported as TR_E_OBJECT. The adapter's
                // specific code is not returned.
                if (!bSuccess)
                {
                    trResult = TRESULT.TR_E_OBJECT;
                }
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "RemoveText", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Toggle all text objects' visibility, including the single text object which hasn't been added to the text object list.
        /// </summary>
        /// <param name="bEnable">true for show, false for hide</param>
        public TRESULT TextOverlay(bool bEnable)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.TextOverlay(bEnable);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "TextOverlay", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Get the clip duration, returns S_FALSE if the clip is a streaming media.
        /// </summary>
        /// <param name="lClipDurationInSecs">Duration of the clip</param>
        public TRESULT GetClipDuration(out long lClipDurationInSecs)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipRendererAdapter == null)
                {
                    // -1 marks "no duration" on both failure paths. On success the value comes
                    // unchanged from the adapter.
                    lClipDurationInSecs = -1;
                    return TRESULT.TR_E_OBJECT;
                }

                trResult = m_CustomClipRendererAdapter.GetClipDuration(out lClipDurationInSecs);

                return trResult;
            }
            catch (Exception Ex)
            {
                lClipDurationInSecs = -1;

                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetClipDuration", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Get the current clip position in percentage.
        /// </summary>
        /// <param name="nClipPosInPercentage">Percentage of clip position, -1 if not present</param>
        public TRESULT GetCurrentPosition(out int nClipPosInPercentage)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                {
                    // -1 marks "no position" here and in the catch below, matching the parameter
                    // documentation.
                    nClipPosInPercentage = -1;

                    return TRESULT.TR_E_OBJECT;
                }
                trResult = m_CustomClipRendererAdapter.GetCurrentPosition(out nClipPosInPercentage);

                return trResult;

            }
            catch (Exception Ex)
            {
                nClipPosInPercentage = -1;

                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetCurrentPosition", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Sets aspect ratio of the current playing stream to any one of the 4:3, 16:9 or original sizes
        /// </summary>
        /// <param name="aspectaRatioType">Aspectratiotype enum of 4:3 aspect ratio, 16:9 aspect ratio or Original</param>
        public TRESULT MaintainAspectRatio(Trinity.Runtime.Rendering.Types.ASPECTRATIOTYPE aspectaRatioType)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.MaintainAspectRatio(aspectaRatioType);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "MaintainAspectRatio", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }

        /// <summary>
        /// Sets the playback rate of the currently playing media streams
        /// Play rate from 0.0625 to 16x
        /// Speed 1 equals 30fps to be consistent with the legacy player.
        /// Speed at 0.0625 equals 0.5fps (aka view every frame for 2s)
        /// Speed at 16 equals playback at 480fps (aka view every frame for 16ms)
        /// 0.0625<= speed <= 16
        /// </summary>
        /// <param name="dSpeed">Playback speed to set</param>
        public TRESULT SetSpeed(double dSpeed)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // The speed is passed on as is. The range in the summary is not enforced here, so
                // the adapter decides what happens outside it.
                trResult = m_CustomClipRendererAdapter.SetSpeed(dSpeed);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "SetSpeed", (int)TRESULT.TR_E_FAIL, Ex.Message);

                return TRESULT.TR_E_FAIL;
            }
        }



        public TRESULT FastForward(string playbackSpeed)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // The speed is passed to the adapter as a string, without being parsed or
                // validated here. On failure it is also stored in the last error info.
                trResult = m_CustomClipRendererAdapter.FastForward(playbackSpeed);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "FastForward", (int)TRESULT.TR_E_FAIL, Ex.Message, 1, playbackSpeed);

                return TRESULT.TR_E_FAIL;
            }
        }
        public TRESULT Reverse(string playbackSpeed)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // Same handling as FastForward: the speed string goes to the adapter unchanged.
                trResult = m_CustomClipRendererAdapter.Reverse(playbackSpeed);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "Reverse", (int)TRESULT.TR_E_FAIL, Ex.Message, 1, playbackSpeed);

                return TRESULT.TR_E_FAIL;
            }
        }
        public TRESULT MuteAudio(bool bToggle)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                trResult = m_CustomClipRendererAdapter.MuteAudio(bToggle);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "MuteAudio", (int)TRESULT.TR_E_FAIL, Ex.Message, 1, bToggle);

                return TRESULT.TR_E_FAIL;
            }
        }
        public TRESULT SetVolume(int iVolume)
        {
            TRESULT trResult = TRESULT.TR_OK;

            try
            {
                if (m_CustomClipRendererAdapter == null)
                    return TRESULT.TR_E_OBJECT;

                // The volume is passed on without a range check here. On failure it is recorded
                // with the error.
                trResult = m_CustomClipRendererAdapter.SetVolume(iVolume);
                return trResult;

            }
            catch (Exception Ex)
            {
                //create an error info for LastError
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "SetVolume", (int)TRESULT.TR_E_FAIL, Ex.Message, 1, iVolume);

                return TRESULT.TR_E_FAIL;
            }
        }

        public void OnClipEvent(_ClipRenderEventType eventType)
        {
            // Only the end-of-play event is forwarded; every other event type is ignored. This
            // method is not wrapped in a try block, so a serialization failure, or a null
            // m_ClipRendererparams before Initialize has succeeded, propagates to the caller.
            if (OnClipRendererEvent != null && eventType == _ClipRenderEventType.eEVENT_CLIP_PLAY_REACHED_END)
            {
                //inform registered clients about the clip ended event
                RenderingEventMsg objRenderingEvent = new RenderingEventMsg();
                objRenderingEvent.eventId = RenderingEventID.EVENTID_CLIP_PLAYBACK_ENDED;
                objRenderingEvent.sourceID = m_RendererID;
                objRenderingEvent.sourceParentID = m_ClipMgrID;
                objRenderingEvent.type = RenderingEventTypes.EVENTTYPE_INFO;
                // The window handle in eventParam2 lets a listener match the event to its display
                // window, the same as for events forwarded from the adapter.
                objRenderingEvent.message = "Clip Play End Reached";
                objRenderingEvent.eventParam2 = Convert.ToString(m_ClipRendererparams.displayWindowHandle);

                string strRenderingEvent = "";
                TrinityXmlSerializeHelper.SerializeToXmlString(objRenderingEvent, ref strRenderingEvent);

                OnClipRendererEvent(strRenderingEvent);


            }
        }
    }
}
