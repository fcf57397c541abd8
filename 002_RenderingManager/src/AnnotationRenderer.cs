/*
 * Connects an analytics provider to a renderer's stream sink, so that annotation data and analytic
 * event notifications arriving through registered callbacks are passed to the sink as annotation
 * samples. Initialize stores the sink and builds the provider's init data, including a decrypted
 * password. StartAnnotationStreaming must come after it: it creates the provider, resolves its
 * event and annotation managers, registers both callbacks and starts it. PauseAnnotation stops or
 * restarts the provider. Cleanup unregisters the callbacks, tears the provider down, clears the
 * shared manager fields and releases the COM stream sink.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Trinity.Runtime;
using Trinity.Runtime.Types;
using Trinity.Runtime.Core;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Utilities;
using Trinity.Utilities;


using TrinityRenderingAdapterLib;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Analytics;

using ActivEyeAnalyticAdapter;

using Trinity.Cameo;
#endregion


namespace Trinity.Services.RenderingManager {
    public class AnnotationRenderer {
        #region Definations
        /// <summary>
        /// Key used to register and unregister the annotation callback; it stays 1 until Initialize
        /// copies CameraUniqueKey over it.
        /// </summary>
        private int mCameraNumber = 1;
        private CameoProvider Decryptor = new CameoProvider();
        // Analytics
        private IStreamSink mStreamSink = null;
        private ITrinityAnalyticInitData mAnnotationInitData = null;
        private ITrinityAnalyticMain mAnnotationMain = null;
        private ITrinityAnalyticAnnotationMgr mAnalyticsAnnotationMgr = null;
        private ITrinityAnalyticEventMgr mAnalyticsEventMngr = null;
        /// <summary>
        /// Last requested pause state, compared in PauseAnnotation so repeated requests with the
        /// same value do nothing.
        /// </summary>
        private bool mCurrentAnnotationStatePaused = false;
        #endregion

        /// <summary>
        /// Initializes the specified stream sink.
        /// </summary>
        /// <param name="streamSink">The stream sink.</param>
        /// <param name="connParams">The parameters.</param>
        /// <returns></returns>
        public bool Initialize(IStreamSink streamSinkInstance,Trinity.ServiceAgent.Types.XML.DeviceRendererInitParameters connParams) {
            // Only stores settings; no provider is created until StartAnnotationStreaming.
            mCameraNumber = connParams.CameraUniqueKey;
            mStreamSink = streamSinkInstance;
            mAnnotationInitData = new TrinityAnalyticInitData();
            // CameoProvider.Decrypt Base64-decodes the stored value, AES-CBC decrypts it and reads
            // UTF-8, throwing ApplicationException on malformed input, which propagates out of
            // Initialize.
            mAnnotationInitData.Password = Decryptor.Decrypt(connParams.AnnotationInitParams.Password); 
            mAnnotationInitData.ServerHostName = connParams.AnnotationInitParams.ServerIpAddress;
            // The port is fixed here rather than taken from connParams.
            mAnnotationInitData.ServerPort = 18081;
            mAnnotationInitData.UserID = connParams.AnnotationInitParams.Username;
            mAnnotationInitData.ReceiveAlarmOnly = false;
            mAnnotationInitData.ReceiveLiveVideo = false;
            mAnnotationInitData.ReceiveLiveVideoWithTrackedObject = true;
            return true;
        }


        /// <summary>
        /// Requires Initialize first, since mAnnotationInitData is dereferenced; a second call
        /// while an instance exists does nothing.
        /// </summary>
        public void StartAnnotationStreaming() {
            if (mAnnotationMain == null) {
                mAnnotationMain = new ActivEyeImplementation();
                // The camera number is copied onto the shared init data only at start time.
                mAnnotationInitData.CameraNumber = mCameraNumber;
                TRESULT tres = ((ITrinityAnalyticBase)mAnnotationMain).Initialize(mAnnotationInitData);
                if (tres != TRESULT.S_OK) {
                    // Clearing the instance on a failed Initialize lets a later call try again
                    // from scratch.
                    mAnnotationMain = null;
                    return;
                }
                // The returned code is not checked, so Start runs even when registration reported
                // an error.
                HandleEventRegister();
                mAnnotationMain.Start();
            }
        }

        public TRESULT PauseAnnotation(bool pause) {
            // The new state is recorded even when no instance exists; StartAnnotationStreaming
            // does not read this flag.
            if (mCurrentAnnotationStatePaused != pause) {
                if (mAnnotationMain != null) {
                    if (pause)
                        mAnnotationMain.Stop();
                    else
                        mAnnotationMain.Start();
                }
                mCurrentAnnotationStatePaused = pause;
            }
            return TRESULT.S_OK;
        }

        /// <summary>
        /// Unregisters both callbacks before the provider is cleaned up and the sink released.
        /// </summary>
        public TRESULT Cleanup() {
            TRESULT tres = TRESULT.S_OK;
            try {
                if (mAnalyticsEventMngr != null) {
                    tres = mAnalyticsEventMngr.Unregister(HandleTrinityAnalyticEvents);
                    if (tres != TRESULT.S_OK) {
                        Log("Cleanup", TRINITY_LOG_TYPE.ERR, "UnRegisteration of 'Event Manager' failed.");
                    }
                }
                if (mAnalyticsAnnotationMgr != null) {
                    tres = mAnalyticsAnnotationMgr.Unregister(mCameraNumber, RenderAnnotationDetail);
                    if (tres != TRESULT.S_OK) {
                        Log("Cleanup", TRINITY_LOG_TYPE.ERR, "UnRegisteration of 'Annotation Manager' failed.");
                    }
                }
                CleanupThisStream();
                // FinalReleaseComObject throws when mStreamSink is null, for example if Initialize
                // never ran, so that case ends in the catch below.
                int count = Marshal.FinalReleaseComObject(mStreamSink);
                while (count > 0) {
                    count = Marshal.FinalReleaseComObject(mStreamSink);
                }
            }
            catch (Exception) {
                return TRESULT.E_ANALYTICAGENT_PROVIDER_CLEANUP_FAILED;
            }
            // Holds the result of the last unregister attempted, so an event-manager failure is
            // replaced by a later annotation-manager result.
            return tres;
        }

        /// <summary>
        /// The finally block clears all three fields even when the provider's Cleanup throws,
        /// letting a later start build a new instance.
        /// </summary>
        private void CleanupThisStream() {
            try {
                try {
                    if (mAnnotationMain != null)
                        mAnnotationMain.Cleanup();
                } catch (Exception x) {
                    Trace.WriteLine(x.ToString());
                }
            } finally {
                mAnalyticsEventMngr = null;
                mAnalyticsAnnotationMgr = null;
                mAnnotationMain = null;
            }
        }

        private TRESULT HandleEventRegister() {
            try {
                TRESULT tres = TRESULT.S_OK;

                if (mAnnotationMain == null) {
                    Log("HandleEventRegister", TRINITY_LOG_TYPE.ERR, "Annotation main is not created. May due to wrong parameters.");
                    return TRESULT.E_ANALYTICAGENT_PROVIDER_NO_INSTANCE;
                }
                if (mAnalyticsEventMngr == null) {
                    tres = CreateAnayticsManager();
                    // Both the result and the field are checked because CreateAnayticsManager can
                    // return S_OK with the event manager still null when the as-cast fails.
                    if (tres != TRESULT.S_OK || mAnalyticsEventMngr == null) {
                        Log("HandleEventRegister", TRINITY_LOG_TYPE.ERR, "Creation of Manager failed");
                        return TRESULT.E_ANALYTICAGENT_PROVIDER_EVENT_MANAGER_FAILED;
                    }
                }
                // Register for Events
                tres = mAnalyticsEventMngr.Register(HandleTrinityAnalyticEvents);
                if (tres != TRESULT.S_OK) {
                    Log("HandleEventRegister", TRINITY_LOG_TYPE.ERR, "Registeration of 'Event Manager' failed.");
                }


                // Register for Annotation
                tres = mAnalyticsAnnotationMgr.Register(mCameraNumber, RenderAnnotationDetail);
                // If the provider does not implement the annotation manager interface,
                // mAnalyticsAnnotationMgr is null and the Register call above throws, which the
                // catch turns into the event-register failure code.
                if (tres != TRESULT.S_OK) {
                    Log("HandleEventRegister", TRINITY_LOG_TYPE.ERR, "Registeration of 'Annotation Manager' failed.");
                }
            }
            catch (Exception e) {
                Log("HandleEventRegister", TRINITY_LOG_TYPE.ERROR, e.ToString());
                return TRESULT.E_ANALYTICAGENT_PROVIDER_EVENTREGISTER_FAILED;
            }
            // Registration errors are only logged, so S_OK is returned unless an exception
            // occurred.
            return TRESULT.S_OK;
        }

        /// <summary>
        /// Uses the provider itself as event manager when its Type says so, and otherwise asks
        /// GetInterface for one; the annotation manager is always the provider cast with as, and it
        /// may be null.
        /// </summary>
        private TRESULT CreateAnayticsManager() {
            try {
                TRESULT tres = TRESULT.S_OK;

                if (mAnnotationMain == null)
                    return TRESULT.E_ANALYTICAGENT_PROVIDER_NO_INSTANCE;

                if (mAnalyticsEventMngr == null) {
                    ITrinityAnalyticBase pinterfaceBase = mAnnotationMain as ITrinityAnalyticBase;
                    if (pinterfaceBase.Type == ANALYTIC_TYPE.ANALYTIC_EVENTMANAGER) {
                        mAnalyticsEventMngr = mAnnotationMain as ITrinityAnalyticEventMgr;
                    }
                    else {
                        ITrinityAnalyticBase pAnalyticEventMgr = null;
                        tres = mAnnotationMain.GetInterface(ANALYTIC_TYPE.ANALYTIC_EVENTMANAGER, out pAnalyticEventMgr);
                        if (tres != TRESULT.S_OK || pAnalyticEventMgr == null) {
                            return TRESULT.E_ANALYTICAGENT_PROVIDER_EVENT_MANAGER_FAILED;
                        }
                        mAnalyticsEventMngr = pAnalyticEventMgr as ITrinityAnalyticEventMgr;
                    }
                }

                if (mAnalyticsAnnotationMgr == null)
                    mAnalyticsAnnotationMgr = mAnnotationMain as ITrinityAnalyticAnnotationMgr;


            }
            catch (Exception) {
                return TRESULT.E_ANALYTICAGENT_PROVIDER_CREATE_ANALYTICS_MANAGER_FAILED;
            }
            return TRESULT.S_OK;
        }

        /// <summary>
        /// Annotation callback: forwards the provider's string as an annotation data sample, and
        /// any exception from the sink is discarded.
        /// </summary>
        private void RenderAnnotationDetail(String annotationObjects) {
            try {
                mStreamSink.RendererAnnotationSample(annotationObjects, _enumAnnotationType.Annotation_Data_Sample);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Event callback: forwards event text as a notification sample, so the sink can tell it
        /// apart from annotation data.
        /// </summary>
        private void HandleTrinityAnalyticEvents(string objEventData) {
            try {
                mStreamSink.RendererAnnotationSample(objEventData, _enumAnnotationType.Notification_Data_Sample);
            }
            catch (Exception e) {
                Log("HandleTrinityAnalyticEvents", TRINITY_LOG_TYPE.ERROR, e.ToString());
            }
        }

        private void Log(string functionName, TRINITY_LOG_TYPE logType, string exception) {
        }
    }
}
