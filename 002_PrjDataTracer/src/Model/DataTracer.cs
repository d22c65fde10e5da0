namespace Prj_DataTracer.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Timers;
    using Microsoft.Research.DynamicDataDisplay;
    using OscilloscopeBase;
    using OscilloscopeBase.Communication;
    using OscilloscopeBase.CustomizedException;
    using OscilloscopeBase.General;
    using OscilloscopeBase.Model;
    using OscilloscopeBase.Model.DataClass;
    using OscilloscopeBase.Utilities;
    using Prj_DataTracer.Model;

    public class DataTracer
    {
        /// <summary>
        /// Each delegate type below matches a method of ITracerUIHandle of the same name, and
        /// SetUIHandler binds one to each event.
        /// </summary>
        private delegate void ShowMessageHandler(String msg);

        private delegate bool FitToScopeViewHandler(Object sender);

        private delegate void UpdateSampleParamPageHandler(UInt32[] bitDevices, UInt32[] wordDevices, UInt32[] realDevices, TracerSamplingConfig config);

        /// <summary>
        /// The UI fills the three ref arrays with the device addresses currently entered on its
        /// sampling page, split by Bit, Word and Real type.
        /// </summary>
        private delegate void GetDeviceAddrHandler(ref UInt32[] bitDevices, ref UInt32[] wordDevices, ref UInt32[] realDevices);

        private delegate TracerSamplingConfig GetSamplingConfigHandler();

        /// <summary>
        /// The UI reports which of its four buttons (online, auto, one-shot trigger, continuous
        /// trigger) are pressed.
        /// </summary>
        private delegate void GetBtnIsPressedValuesHandler(ref Boolean onOffline, ref Boolean autoMode, ref Boolean oneTrigMode, ref Boolean contTrigMode);

        private delegate void SetTriggerLineHandler(Boolean isVisible);

        private delegate void UpdateMeasurementValuesHandler();

        private delegate void OnOfflineUIBehaviorHandler();

        private delegate void AutoModeUIBehaviorHandler();

        private delegate void OneShotTriggerUIBehaviorHandler();

        private delegate void ContTriggerUIBehaviorHandler();

        public enum TracerToDo
        {
            /// <summary>
            /// Initial state; the tick does nothing here, so the timer can run before any UI
            /// handler is bound.
            /// </summary>
            TracerToDo_Offline,

            TracerToDo_Online,

            /// <summary>
            /// Handled on the next tick by assigning Stop, whose setter sends the stop action to
            /// the PLC.
            /// </summary>
            TracerToDo_SwitchToStop,

            /// <summary>
            /// Handled on the next tick by CompareConfigAndSwitchTo, which checks the configuration
            /// before any mode change.
            /// </summary>
            TracerToDo_SwitchToTriggerMode,

            TracerToDo_SwitchToAutoMode,

            /// <summary>
            /// Reads the device lists and sampling settings from the PLC into the page, then falls
            /// back to Stop.
            /// </summary>
            TracerToDo_UploadSampleParams,

            TracerToDo_DownloadSampleParams,

            /// <summary>
            /// Idle and connected; the tick only probes the PLC state every few seconds.
            /// </summary>
            TracerToDo_Stop,

            /// <summary>
            /// Polls the PLC every tick and plots the whole record buffer once a trigger has
            /// occurred.
            /// </summary>
            TracerToDo_TriggerMode,

            /// <summary>
            /// Fetches and plots one sample of every device on each tick.
            /// </summary>
            TracerToDo_AutoMode
        }

        /// <summary>
        /// Define an object that described sampling parameters.
        /// </summary>
        private class SampleParams
        {
            public UInt32[] bitDevice = null;

            public UInt32[] wordDevice = null;

            public UInt32[] realDevice = null;

            public TracerSamplingConfig config = null;

            /// <summary>
            /// Initialize a instance of <code>SampleParams</code> class.
            /// </summary>
            /// <param name="bitDevice">the array filled with device addresses of Bit type</param>
            /// <param name="wordDevice">the array filled with device addresses of Word type</param>
            /// <param name="realDevice">the array filled with device addresses of Real type</param>
            /// <param name="config">current tracer configuration, that is maximum sampling count, trigger setting and so on</param>
            public SampleParams(UInt32[] bitDevice, UInt32[] wordDevice, UInt32[] realDevice, TracerSamplingConfig config)
            {
                this.bitDevice = bitDevice;
                this.wordDevice = wordDevice;
                this.realDevice = realDevice;
                this.config = config;
            }

            /// <summary>
            /// Compare this one instance against the specified object.
            /// </summary>
            /// <param name="sampleParams"></param>
            /// <returns> 0 means two objects are equal, while -1 means they are not. </returns>
            public Int32 CompareTo(SampleParams sampleParams)
            {
                // Null lists on both instances are replaced by empty arrays, so null and empty
                // compare equal; note that the argument object is changed too.
                if (this.bitDevice == null)
                    this.bitDevice = new UInt32[0];

                if (this.wordDevice == null)
                    this.wordDevice = new UInt32[0];

                if (this.realDevice == null)
                    this.realDevice = new UInt32[0];

                if (sampleParams.bitDevice == null)
                    sampleParams.bitDevice = new UInt32[0];

                if (sampleParams.wordDevice == null)
                    sampleParams.wordDevice = new UInt32[0];

                if (sampleParams.realDevice == null)
                    sampleParams.realDevice = new UInt32[0];

                // The configs differ when exactly one is null, or when both exist and
                // TracerSamplingConfig.CompareTo is non-zero; two null configs are equal, which is
                // how callers skip the config check in auto mode.
                Boolean bDiffConfig =
                    (this.config == null && sampleParams.config != null)
                    || (this.config != null && sampleParams.config == null)
                    || (this.config != null && sampleParams.config != null && this.config.CompareTo(sampleParams.config) != 0);

                // Lengths are checked first, so the element loop below can index the other list
                // with the positions of this one without going out of range.
                if ((this.bitDevice.Length != sampleParams.bitDevice.Length)
                    || (this.wordDevice.Length != sampleParams.wordDevice.Length)
                    || (this.realDevice.Length != sampleParams.realDevice.Length)
                    || bDiffConfig)
                    return (-1);

                UInt32[][] thisDeviceLists = { this.bitDevice, this.wordDevice, this.realDevice };
                UInt32[][] otherDeviceLists = { sampleParams.bitDevice, sampleParams.wordDevice, sampleParams.realDevice };

                // Walks bit, word and real lists in turn. Example: this {100, 101} and other {100,
                // 102} fail at j = 1 and return -1; identical lists of every type fall through to
                // 0.
                for (Int32 i = 0; i < thisDeviceLists.Length; i++)
                {
                    UInt32[] thisDevices = thisDeviceLists[i];
                    UInt32[] otherDevices = otherDeviceLists[i];

                    for (Int32 j = 0; j < thisDevices.Length; j++)
                        if (thisDevices[j] != otherDevices[j])
                            return (-1);
                }

                return (0);
            }
        }

        public const Int32 Max_Total_Sample_Period = 1000;

        public const Int32 MaxDevice = 20;

        private event FitToScopeViewHandler FitToScopeView;

        private event ShowMessageHandler ShowMessage;

        private event UpdateSampleParamPageHandler UpdateSampleParamPage;

        private event GetDeviceAddrHandler GetDeviceAddr;

        private event GetSamplingConfigHandler GetSamplingConfig;

        private event GetBtnIsPressedValuesHandler GetBtnIsPressedValues;

        private event SetTriggerLineHandler SetTriggerLine;

        private event UpdateMeasurementValuesHandler UpdateMeasurementValues;

        private event OnOfflineUIBehaviorHandler OnOfflineUIBehavior;

        private event AutoModeUIBehaviorHandler AutoModeUIBehavior;

        private event OneShotTriggerUIBehaviorHandler OneShotTriggerUIBehavior;

        private event ContTriggerUIBehaviorHandler ContTriggerUIBehavior;

        public Int32 MaxSamplePeriod
        {
            get { return (Max_Total_Sample_Period); }
        }

        /// <summary>
        /// Starts as Offline so the first timer ticks, which arrive before any UI handler is bound,
        /// do no work.
        /// </summary>
        private TracerToDo toDo = TracerToDo.TracerToDo_Offline;

        public TracerToDo ToDo
        {
            get { return (this.toDo); }
            // Not a plain store: for Offline, Online and Stop, UI handlers (and for Stop a PLC
            // command) run before the new value is kept.
            set
            {
                // Every mode button the UI reports as pressed gets its behavior handler invoked,
                // followed by the on/offline handler.
                if (value == TracerToDo.TracerToDo_Offline)
                {
                    Boolean onOffline = false, autoMode = false, oneTrigMode = false, contTrigMode = false;

                    GetBtnIsPressedValues.Invoke(ref onOffline, ref autoMode, ref oneTrigMode, ref contTrigMode);

                    if (autoMode)
                        AutoModeUIBehavior.Invoke();
                    if (oneTrigMode)
                        OneShotTriggerUIBehavior.Invoke();
                    if (contTrigMode)
                        ContTriggerUIBehavior.Invoke();

                    OnOfflineUIBehavior.Invoke();
                }
                else if (value == TracerToDo.TracerToDo_Online)
                {
                    OnOfflineUIBehavior.Invoke();
                }
                else if (value == TracerToDo.TracerToDo_Stop)
                {
                    SwitchStateTo(DataTracerProtocol.TracerActionOrState.ActSt_Stop);

                    Boolean onOffline = false, autoMode = false, oneTrigMode = false, contTrigMode = false;

                    GetBtnIsPressedValues.Invoke(ref onOffline, ref autoMode, ref oneTrigMode, ref contTrigMode);

                    if (autoMode)
                        AutoModeUIBehavior.Invoke();
                    if (oneTrigMode)
                        OneShotTriggerUIBehavior.Invoke();
                    if (contTrigMode)
                        ContTriggerUIBehavior.Invoke();
                }

                // The SwitchTo, Upload, Download, TriggerMode and AutoMode values reach here with
                // no side effects.
                this.toDo = value;
            }
        }

        public Int32 XAxisDivSpan
        {
            get { return (this.mgr.GetXDivSpan()); }
            set { this.mgr.SetXDivSpan(value); }
        }

        public AvailableHorizAxis UsingHorizAxis
        {
            get { return (this.mgr.UsingHorizAxis); }
            set { this.mgr.UsingHorizAxis = value; }
        }

        public List<OscilloscopeBase.Model.ScopeChannel> ChannelPool
        {
            get { return (this.mgr.Pool); }
        }

        private OscilloscopeBase.Model.ScopeChannelMgr mgr = null;

        /// <summary>
        /// hashtable that key is parent symbol name, and value is an object of ScopeDevice class.
        /// </summary>
        private OrderedDictionary deviceMap = null;

        /// <summary>
        /// CalcDeviceIndex swaps in a new dictionary, so a reference taken from this property
        /// before that call no longer tracks the tracer's devices.
        /// </summary>
        public OrderedDictionary DeviceMap
        {
            get { return (this.deviceMap); }
        }

        private System.Timers.Timer timer = null;

        /// <summary>
        /// Checked only at the end of each tick; setting it stops the timer from being re-armed but
        /// does not cancel a tick already posted.
        /// </summary>
        public Boolean StopTimer = false;

        /// <summary>
        /// Forces a GC.Collect at most once every 10 seconds of ticks.
        /// </summary>
        private DateTime LastExecuteGcTime = DateTime.Now;

        private DateTime LastAutoModeTime = DateTime.Now;

        /// <summary>
        /// Throttles the connection probe in Stop state to one per 5 seconds.
        /// </summary>
        private DateTime LastCheckStopStateTime = DateTime.Now;

        /// <summary>
        /// Stays null until SetComMgrConfigAndDeviceTable runs; GetComMgr then falls back to its
        /// built-in driver name and the loopback address.
        /// </summary>
        private ConfigFromISP configFromISP = null;

        public ConfigFromISP IspConfig
        {
            get { return (this.configFromISP); }
        }

        /// <summary>
        /// Cached by UploadSampleParam on every successful read; a failed read leaves the previous
        /// value here.
        /// </summary>
        private TracerSamplingConfig sampleConfig = null;

        public TracerSamplingConfig SampleConfig
        {
            get { return (this.sampleConfig); }
        }

        /// <summary>
        /// Initialize a instance of DataTracer class.
        /// </summary>
        public DataTracer(ChartPlotter plotter)
        {
            // The plot manager starts on the integer horizontal axis, so x positions are sample
            // counts, advanced by zero dots on the parent channel.
            plotter.Legend.Visibility = Visibility.Hidden;
            this.mgr = new OscilloscopeBase.Model.ScopeChannelMgr(plotter, OscilloscopeBase.Model.AvailableHorizAxis.IntegerAxis);
            this.mgr.UsingHorizAxis = OscilloscopeBase.Model.AvailableHorizAxis.IntegerAxis;
            this.deviceMap = new OrderedDictionary();

            // A 1 ms one-shot timer. AutoReset is false, so timer_Tick re-enables it at the end of
            // its dispatched work; the next tick therefore starts only after the previous one
            // finished, however long PLC traffic or a message box took.
            this.timer = new System.Timers.Timer(1);
            this.timer.Elapsed += new ElapsedEventHandler(this.timer_Tick);
            this.timer.AutoReset = false;
            this.timer.Enabled = true;
        }

        public void SetYAxis(Double divSpan, Boolean usingBoolYAxis)
        {
            this.mgr.SetYDivSpan(divSpan, usingBoolYAxis);
        }

        public OscilloscopeBase.Model.ScopeChannel FindChannel(String channelName)
        {
            return (this.mgr.FindChannel(channelName));
        }

        /// <summary>
        /// A null handler is ignored. Each call adds further subscriptions, so calling it twice
        /// runs every UI method twice, and GetSamplingConfig would then return the result of the
        /// last subscriber.
        /// </summary>
        public void SetUIHandler(ITracerUIHandle handler)
        {
            if (handler == null)
                return;

            this.FitToScopeView += new FitToScopeViewHandler(handler.FitToScopeView);

            this.ShowMessage += new ShowMessageHandler(handler.ShowMessage);

            this.UpdateSampleParamPage += new UpdateSampleParamPageHandler(handler.UpdateSampleParamPage);

            this.GetDeviceAddr += new GetDeviceAddrHandler(handler.GetDeviceAddr);

            this.GetSamplingConfig += new GetSamplingConfigHandler(handler.GetSamplingConfig);

            this.GetBtnIsPressedValues += new GetBtnIsPressedValuesHandler(handler.GetBtnIsPressedValues);

            this.SetTriggerLine += new SetTriggerLineHandler(handler.SetTriggerLine);

            this.UpdateMeasurementValues += new UpdateMeasurementValuesHandler(handler.UpdateMeasurementValues);

            this.OnOfflineUIBehavior += new OnOfflineUIBehaviorHandler(handler.OnOfflineUIBehavior);

            this.AutoModeUIBehavior += new AutoModeUIBehaviorHandler(handler.AutoModeUIBehavior);

            this.OneShotTriggerUIBehavior += new OneShotTriggerUIBehaviorHandler(handler.OneShotTriggerUIBehavior);

            this.ContTriggerUIBehavior += new ContTriggerUIBehaviorHandler(handler.ContTriggerUIBehavior);
        }

        public List<Point>[] GetOriginChannelPoints()
        {
            return (this.mgr.GetOriginChannelPoints());
        }

        public void RedrawChart()
        {
            this.mgr.RedrawChart();
        }

        public Hashtable AutoSeparateChannels()
        {
            return (this.mgr.AutoSeparateChannels());
        }

        public Hashtable AutoMergeChannels()
        {
            return (this.mgr.AutoMergeChannels());
        }

        public void ClearAllChannels()
        {
            this.mgr.ClearAllChannels();
        }

        public void Reset()
        {
            this.mgr.Reset();
            this.deviceMap.Clear();
        }

        /// <summary>
        /// The symbol name takes no part in the key; sample source 3 always maps to SampleSrc_3,
        /// which lets RemoveDataDevice pass an empty name.
        /// </summary>
        public String GetCompositeSymbolName(Int32 sampleSrcNo, String symbolName)
        {
            return ("SampleSrc_" + sampleSrcNo.ToString());
        }

        /// <summary>
        /// Bit devices get a boolean channel and every other type a numeric one. The new device
        /// goes at the end of deviceMap with no DeviceIndex set here, so CalcDeviceIndex must run
        /// before values are uploaded. A sample source number already present makes deviceMap.Add
        /// throw, after the channel was already added to the manager.
        /// </summary>
        public OscilloscopeBase.Model.ScopeChannel AddDataDevice(DeviceInfo.DeviceDataType dataType, Int32 sampleSrcNo, String symbolName, String deviceName, Color lineColor)
        {
            OscilloscopeBase.Model.ScopeChannel.ScopeChannelType channelType = (dataType == DeviceInfo.DeviceDataType.Type_Bit) ? OscilloscopeBase.Model.ScopeChannel.ScopeChannelType.ScopeChannelBool : OscilloscopeBase.Model.ScopeChannel.ScopeChannelType.ScopeChannelNumeric;
            String compositeSymbol = GetCompositeSymbolName(sampleSrcNo, symbolName);
            OscilloscopeBase.Model.ScopeChannel channel = this.mgr.AddOneChannel(channelType, compositeSymbol, lineColor);

            DeviceInfo devInfo = new DeviceInfo(dataType, symbolName, deviceName);
            this.deviceMap.Add(compositeSymbol, new ScopeDevice(devInfo, channel));

            return (channel);
        }

        /// <summary>
        /// OrderedDictionary.Remove ignores a missing key. The remaining devices keep their old
        /// DeviceIndex values until CalcDeviceIndex is called again.
        /// </summary>
        public void RemoveDataDevice(Int32 sampleSrcNo)
        {
            String compositeSymbol = GetCompositeSymbolName(sampleSrcNo, "");

            this.mgr.RemoveChannel(compositeSymbol);
            this.deviceMap.Remove(compositeSymbol);
        }

        /// <summary>
        /// Gives devices consecutive indices grouped by type in the order Bit, Word, DWord, Real,
        /// keeping insertion order within a type, and rebuilds the map in that order. Example:
        /// [SampleSrc_1 Real, SampleSrc_2 Bit, SampleSrc_3 Word] becomes SampleSrc_2 = 0,
        /// SampleSrc_3 = 1, SampleSrc_1 = 2. A device whose type is none of the four would be left
        /// out of the rebuilt map.
        /// </summary>
        public void CalcDeviceIndex()
        {
            if (this.deviceMap == null)
                return;

            DeviceInfo.DeviceDataType[] dataTypeArray = { DeviceInfo.DeviceDataType.Type_Bit, DeviceInfo.DeviceDataType.Type_Word,
                                                            DeviceInfo.DeviceDataType.Type_DWord, DeviceInfo.DeviceDataType.Type_Real };
            OrderedDictionary orderMap = new OrderedDictionary();
            Int16 index = 0;

            foreach (DeviceInfo.DeviceDataType dataType in dataTypeArray)
            {
                foreach (DictionaryEntry entry in this.deviceMap)
                {
                    String symbolName = (String)entry.Key;
                    ScopeDevice device = (ScopeDevice)entry.Value;

                    if (device.DeviceInfo.DataType == dataType)
                    {
                        device.DeviceInfo.DeviceIndex = index++;
                        orderMap.Add(symbolName, device);
                    }
                }
            }

            this.deviceMap = orderMap;
        }

        /// <summary>
        /// Adds the callback to the manager's event, so repeated calls pile up subscriptions; null
        /// is ignored.
        /// </summary>
        public void SetDisplayViewport(ScopeChannelMgr.SetDisplayRect callBack)
        {
            if (callBack != null)
            {
                this.mgr.SetDisplayViewport += callBack;
            }
        }

        /// <summary>
        /// One round trip asking for the tracer state. The timer uses it both to decide what to do
        /// and, in Stop state, as a connection probe whose only effect is any exception it raises.
        /// </summary>
        public DataTracerProtocol.TracerActionOrState GetMachineState()
        {
            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8000ReqPacket(DataTracerProtocol.TracerActionOrState.Act_GetTracerState);
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            return (dataTracerProtocol.ParseFunc42xxAct8000Resp(responsePacket));
        }

        private ScopeComMgr GetComMgr()
        {
            String driverName = "AS300";
            String driverID = "";
            String targetIP = "127.0.0.1";

            if (this.IspConfig != null && this.IspConfig.DriverName != null && this.IspConfig.DriverName.Trim().Length != 0)
                driverName = this.IspConfig.DriverName;
            if (this.IspConfig != null && this.IspConfig.PLC_IP != null && this.IspConfig.PLC_IP.Trim().Length != 0
                && !this.IspConfig.PLC_IP.Equals("0.0.0.0", StringComparison.OrdinalIgnoreCase))
                targetIP = this.IspConfig.PLC_IP;
            if (this.IspConfig != null)
                driverID = this.IspConfig.DriverID;

            return (ScopeComMgr.GetUsbVirtualComMgr(driverName, driverID, targetIP, Application.Current.MainWindow));
        }

        /// <summary>
        /// Sends one action to the tracer; the response is parsed, but the parsed state is not
        /// returned to the caller.
        /// </summary>
        public void SwitchStateTo(DataTracerProtocol.TracerActionOrState toState)
        {
            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8000ReqPacket(toState);
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            dataTracerProtocol.ParseFunc42xxAct8000Resp(responsePacket);
        }

        /// <summary>
        /// Pushes the page's configuration to the PLC, device addresses first and then sampling
        /// settings. An exception from the address download propagates. For the sampling step, only
        /// ScopeApExceptions with the two listed keys are absorbed, so the success message still
        /// appears even though those settings were not sent.
        /// </summary>
        private void DownloadAllConfig()
        {
            UInt32[] bitDevices = null, wordDevices = null, realDevices = null;

            GetDeviceAddr.Invoke(ref bitDevices, ref wordDevices, ref realDevices);
            DownloadDeviceAddr(bitDevices, wordDevices, realDevices);

            try
            {
                TracerSamplingConfig sampleConfig = GetSamplingConfig.Invoke();
                DownloadSampleParam(sampleConfig);
            }
            catch (ScopeApException apex)
            {
                ScopeDTracerLangMsgKey langKey = (ScopeDTracerLangMsgKey)apex.LangMsgKey;

                if (langKey != ScopeDTracerLangMsgKey.Msg_SamplePeriodCannotExceedMax
                    && langKey != ScopeDTracerLangMsgKey.Msg_TriggConf_TriggPosOutRange)
                    throw apex;
            }

            ShowMessage.Invoke(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_DownloadSampleParamsSuccessfully.ToString()));
        }

        /// <summary>
        /// Null lists are turned into empty arrays, so the request always carries all three device
        /// groups.
        /// </summary>
        private void DownloadDeviceAddr(UInt32[] bitDevices, UInt32[] wordDevices, UInt32[] realDevices)
        {
            if (bitDevices == null)
                bitDevices = new UInt32[0];

            if (wordDevices == null)
                wordDevices = new UInt32[0];

            if (realDevices == null)
                realDevices = new UInt32[0];

            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8001ReqPacket(bitDevices, wordDevices, realDevices);
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            dataTracerProtocol.ParseFunc42xxAct8001Resp(responsePacket);
        }

        /// <summary>
        /// With no config from the page, nothing is sent and no PLC exchange happens.
        /// </summary>
        private void DownloadSampleParam(TracerSamplingConfig samplingConfig)
        {
            if (samplingConfig == null)
                return;

            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8002ReqPacket(samplingConfig);
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            dataTracerProtocol.ParseFunc42xxAct8002Resp(responsePacket);
        }

        /// <summary>
        /// BitConverter.ToString shows the bytes as dash-separated hex pairs, e.g. {0x01, 0xAB}
        /// gives 01-AB.
        /// </summary>
        private void PrintByteArrayInHex(String byteArrName, Byte[] b)
        {
            MessageBox.Show(byteArrName + ", " + BitConverter.ToString(b));
        }

        /// <summary>
        /// Every exception is swallowed, leaving the ref arrays as they were; since callers pass
        /// nulls, a failed read looks the same as a PLC with no configured devices.
        /// </summary>
        public void UploadDeviceAddr(ref UInt32[] bitDevices, ref UInt32[] wordDevices, ref UInt32[] realDevices)
        {
            try
            {
                DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
                Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8003ReqPacket();
                ScopeComMgr comMgr = GetComMgr();

                comMgr.SendReq(reqPacket);

                Byte[] responsePacket = comMgr.GetResp();

                comMgr.Close();

                dataTracerProtocol.ParseFunc42xxAct8003Resp(responsePacket, ref bitDevices, ref wordDevices, ref realDevices);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null on any failure and only overwrites the cached sampleConfig when the
        /// response parsed.
        /// </summary>
        public TracerSamplingConfig UploadSampleParam()
        {
            try
            {
                DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
                Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8004ReqPacket();
                ScopeComMgr comMgr = GetComMgr();

                comMgr.SendReq(reqPacket);

                Byte[] responsePacket = comMgr.GetResp();

                comMgr.Close();

                this.sampleConfig = dataTracerProtocol.ParseFunc42xxAct8004Resp(responsePacket);

                return (this.sampleConfig);
            }
            catch (Exception)
            {
                return (null);
            }
        }

        /// <summary>
        /// Reads the triggered record buffer one device at a time, keyed by DeviceIndex, and
        /// appends every record to that device's channel (bits as 1 or 0, words and dwords as
        /// integers, reals as floats). Each device is polled again while the PLC reports remaining
        /// records. Any failure closes the connection and rethrows to the timer, which turns the
        /// tracer offline.
        /// </summary>
        public void UploadTriggeredDeviceValue()
        {
            var pairList_ScopeDevice = DeviceMap
                                        .Cast<DictionaryEntry>()
                                        .Select(entry => new KeyValuePair<String, ScopeDevice>((String)entry.Key, (ScopeDevice)entry.Value));
            Int32 sampleCount = 0;

            foreach (KeyValuePair<String, ScopeDevice> itorMap in pairList_ScopeDevice)
            {
                DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
                Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8005ReqPacket((UInt16)itorMap.Value.DeviceInfo.DeviceIndex);
                ScopeComMgr comMgr = GetComMgr();

                try
                {
                    Boolean needPollMore = true;

                    // The count is reset for each device, so after the loop it holds only the last
                    // device's record total, which then sets how many x steps the parent channel
                    // gets.
                    sampleCount = 0;

                    while (needPollMore)
                    {
                        comMgr.SendReq(reqPacket);

                        Byte[] responsePacket = comMgr.GetResp();

                        comMgr.Close();

                        DeviceInfo.DeviceDataType dataType = itorMap.Value.DeviceInfo.DataType;
                        Boolean[] bitRecords = null;
                        Int32[] wordRecords = null;
                        Single[] realRecords = null;
                        Int32 remainingNum = 0;

                        sampleCount += dataTracerProtocol.ParseFunc42xxAct8005Resp(responsePacket, dataType, ref bitRecords, ref wordRecords, ref realRecords, ref remainingNum);

                        // The PLC reports how many records are still buffered; a non-zero value
                        // sends the same request again for the next block.
                        needPollMore = (remainingNum > 0);

                        ScopeChannel channel = itorMap.Value.Channel;

                        // The record array matching the device's type must have been filled; a
                        // null one raises an exception with a short code and ends the upload.
                        if (dataType == DeviceInfo.DeviceDataType.Type_Bit)
                        {
                            if (bitRecords == null)
                                throw (new Exception("bR"));
                            else
                            {
                                foreach (Boolean it in bitRecords)
                                {
                                    channel.AddOneDot(it ? 1 : 0);
                                } // eof foreach
                            } // eof if...else...
                        } // eof if
                        else if (dataType == DeviceInfo.DeviceDataType.Type_Word || dataType == DeviceInfo.DeviceDataType.Type_DWord)
                        {
                            if (wordRecords == null)
                                throw (new Exception("wR"));
                            else
                            {
                                foreach (Int32 it in wordRecords)
                                {
                                    channel.AddOneDot(it);
                                } // eof forewach
                            } // eof if...else...
                        } // eof if
                        else if (dataType == DeviceInfo.DeviceDataType.Type_Real)
                        {
                            if (realRecords == null)
                                throw (new Exception("rR"));
                            else
                            {
                                foreach (Single it in realRecords)
                                {
                                    channel.AddOneDot(it);
                                } // eof foreach
                            } // eof if...else...
                        } // eof if
                    } // eof while

                    // Shows the trigger line; it is invoked once per device, after that device's
                    // records are plotted.
                    SetTriggerLine.Invoke(true);
                }
                catch (Exception ex)
                {
                    comMgr.Close();
                    throw (ex);
                }
            } // eof foreach

            // Adds one zero dot per sample so the horizontal axis spans the records. Example: 3
            // devices of 200 records each, with the last one at 200, give 200 parent points.
            ScopeChannel parentChannel = FindChannel(ScopeChannelMgr.ParentChannelName);

            for (Int32 i = 0; i < sampleCount; i++)
            {
                parentChannel.AddOneDot(0);
            }

            FitToScopeView.Invoke(null);
        }

        /// <summary>
        /// Takes the largest max and smallest min of all channels, after mapping each to the parent
        /// channel's Y scale. If any mapping throws, it returns at once and leaves both ref values
        /// unchanged.
        /// </summary>
        public void GetFitYAxisMinMax(ref Double yMin, ref Double yMax)
        {
            // With an empty device map these seeds are written out unchanged, giving yMin =
            // Double.MaxValue and yMax = Double.MinValue.
            Double iyMin = Double.MaxValue, iyMax = Double.MinValue;

            foreach (DictionaryEntry entry in this.deviceMap)
            {
                ScopeDevice device = entry.Value as ScopeDevice;
                ScopeChannel channel = device.Channel;

                try
                {
                    Double val_max = channel.ToParentYAxisScale(channel.MaxValue);
                    Double val_min = channel.ToParentYAxisScale(channel.MinValue);

                    if (val_max > iyMax)
                        iyMax = val_max;
                    if (val_min < iyMin)
                        iyMin = val_min;
                }
                catch (Exception)
                {
                    return;
                }
            }

            yMin = iyMin; yMax = iyMax;
        }

        /// <summary>
        /// One round trip returning the time the current trigger occurred, as parsed from the PLC
        /// response.
        /// </summary>
        public DateTime UploadCurrentTriggeredTime()
        {
            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8006ReqPacket();
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            return (dataTracerProtocol.ParseFunc42xxAct8006Resp(responsePacket));
        }

        /// <summary>
        /// Reads one current value of every device in a single exchange. The values come back split
        /// into bit, word and real arrays and are handed to devices sorted by DeviceIndex: bits
        /// first, then words, then reals, one device per value. This only lines up after
        /// CalcDeviceIndex; DWord devices, indexed between Word and Real, take values from the word
        /// array.
        /// </summary>
        public void UploadDeviceValueForAutoMode(ref Boolean[] bitRecords, ref Int32[] wordRecords, ref Single[] realRecords)
        {
            DataTracerProtocol dataTracerProtocol = new DataTracerProtocol();
            Byte[] reqPacket = dataTracerProtocol.GenFunc42xxAct8007ReqPacket();
            ScopeComMgr comMgr = GetComMgr();

            comMgr.SendReq(reqPacket);

            Byte[] responsePacket = comMgr.GetResp();

            comMgr.Close();

            dataTracerProtocol.ParseFunc42xxAct8007Resp(responsePacket, ref bitRecords, ref wordRecords, ref realRecords);

            var pairList_ScopeDevice = DeviceMap
                                        .Cast<DictionaryEntry>()
                                        .Select(entry => new KeyValuePair<String, ScopeDevice>((String)entry.Key, (ScopeDevice)entry.Value));
            List<ScopeDevice> sortedScopeDeviceList = pairList_ScopeDevice.OrderBy(entry => entry.Value.DeviceInfo.DeviceIndex)
                                                        .Select(entry => entry.Value)
                                                        .ToList<ScopeDevice>();
            // Shared cursor over the sorted devices. Example: indices 0 Bit, 1 Word, 2 Real with
            // one value per array feed device 0, 1 and 2 in turn. More values than devices make
            // the list indexer throw.
            Int32 deviceIndex = 0;

            if (bitRecords != null)
            {
                foreach (Boolean it in bitRecords)
                {
                    sortedScopeDeviceList[deviceIndex++].Channel.AddOneDot(it ? 1 : 0);
                } // eof foreach
            } // eof if

            if (wordRecords != null)
            {
                foreach (Int32 it in wordRecords)
                {
                    sortedScopeDeviceList[deviceIndex++].Channel.AddOneDot(it);
                } // eof foreach
            } // eof if

            if (realRecords != null)
            {
                foreach (Single it in realRecords)
                {
                    sortedScopeDeviceList[deviceIndex++].Channel.AddOneDot(it);
                } // eof foreach
            } // eof if

            ScopeChannel parentChannel = FindChannel(ScopeChannelMgr.ParentChannelName);

            if (parentChannel != null)
                parentChannel.AddOneDot(0); // add one time-point for control x-axis
        }

        /// <summary>
        /// Runs on a thread-pool thread, so all work is marshalled to the UI dispatcher, where PLC
        /// calls, UI events and message boxes run. Any ScopeApException turns the tracer offline
        /// and shows its localized text; any other exception shows its raw message, then also goes
        /// offline.
        /// </summary>
        private void timer_Tick(Object sender, EventArgs eArg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    switch (ToDo)
                    {
                        case TracerToDo.TracerToDo_Offline:
                            // Do NOT anything. 
                            break;

                        case TracerToDo.TracerToDo_Stop:
                            // The returned state is ignored, so only an exception from the
                            // exchange has an effect: it lands in the catch blocks below and turns
                            // the tracer offline.
                            if (DateTime.Now.Subtract(this.LastCheckStopStateTime).TotalSeconds > 5.0)
                            {
                                GetMachineState(); // check whether connection is lost.
                                this.LastCheckStopStateTime = DateTime.Now;
                            }
                            break;

                        case TracerToDo.TracerToDo_Online:
                            Online();
                            break;

                        case TracerToDo.TracerToDo_SwitchToStop:
                            ToDo = TracerToDo.TracerToDo_Stop;
                            break;

                        case TracerToDo.TracerToDo_SwitchToTriggerMode:
                            CompareConfigAndSwitchTo(TracerToDo.TracerToDo_TriggerMode);
                            break;

                        case TracerToDo.TracerToDo_SwitchToAutoMode:
                            CompareConfigAndSwitchTo(TracerToDo.TracerToDo_AutoMode);
                            break;

                        case TracerToDo.TracerToDo_UploadSampleParams:
                            // Whether or not the PLC had devices, the state ends at Stop, whose
                            // setter also sends the stop action to the PLC.
                            UInt32[] bitDevices = null, wordDevices = null, realDevices = null;

                            // Ready for uploading...
                            UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);

                            TracerSamplingConfig config = UploadSampleParam();
                            Boolean bHasDevices = (bitDevices != null && bitDevices.Length != 0) || (wordDevices != null && wordDevices.Length != 0) || (realDevices != null && realDevices.Length != 0);

                            if (bHasDevices == false)
                                MessageBox.Show(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_PLCNotConfigureSampleParams.ToString()));
                            else
                            {
                                UpdateSampleParamPage.Invoke(bitDevices, wordDevices, realDevices, config);
                                ShowMessage.Invoke(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_UploadSampleParamsSuccessfully.ToString()));
                            }

                            // switch to stop mode.
                            ToDo = TracerToDo.TracerToDo_Stop;
                            break;

                        case TracerToDo.TracerToDo_DownloadSampleParams:
                            // A failure here skips the Stop assignment and reaches the catch
                            // blocks, which turn the tracer offline instead.
                            DownloadAllConfig();

                            // switch to stop mode.
                            ToDo = TracerToDo.TracerToDo_Stop;
                            break;

                        case TracerToDo.TracerToDo_TriggerMode:
                            // Polled on every tick; nothing happens until the PLC reports a
                            // trigger.
                            DataTracerProtocol.TracerActionOrState state = GetMachineState();

                            if (state == DataTracerProtocol.TracerActionOrState.St_IsTriggered)
                            {
                                // The plot is cleared before the upload, so each trigger shows
                                // only its own record buffer.
                                this.mgr.ClearAllChannels();

                                // Upload triggered time.
                                DateTime trigTime = UploadCurrentTriggeredTime();

                                // Ready for plotting...
                                UploadTriggeredDeviceValue();

                                // update trigger-time information on UI
                                UpdateMeasurementValues.Invoke();

                                Boolean onOffline = false, autoMode = false, oneTrigMode = false, contTrigMode = false;

                                GetBtnIsPressedValues.Invoke(ref onOffline, ref autoMode, ref oneTrigMode, ref contTrigMode);

                                if (contTrigMode)
                                    SwitchStateTo(DataTracerProtocol.TracerActionOrState.ActSt_TriggerModeRun);
                                else
                                    ToDo = TracerToDo.TracerToDo_Stop;
                            }
                            break;

                        case TracerToDo.TracerToDo_AutoMode:
                            // Each tick appends one sample, so the plot grows by one x step per
                            // tick.
                            this.LastAutoModeTime = DateTime.Now;

                            // Ready for plotting...
                            Boolean[] bitRecords = null;
                            Int32[] wordRecords = null;
                            Single[] realRecords = null;

                            UploadDeviceValueForAutoMode(ref bitRecords, ref wordRecords, ref realRecords);

                            // update measurement values
                            UpdateMeasurementValues.Invoke();

                            ScopeChannel parentChannel = FindChannel(ScopeChannelMgr.ParentChannelName);

                            // Once the parent channel is full, one point is popped from every
                            // channel in the pool, so the plot keeps a window of constant length.
                            if (parentChannel.MaxCapacityIsFull)
                            {
                                for (Int32 i = 0; i < this.mgr.Pool.Count; i++)
                                {
                                    this.mgr.Pool[i].PopOnePoint();
                                }
                            }
                            break;
                    } // eof switch...case..
                }
                catch (ScopeApException apex)
                {
                    ToDo = TracerToDo.TracerToDo_Offline;

                    ShowMessage.Invoke(apex.MsgInCurrentLanguage);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);

                    ToDo = TracerToDo.TracerToDo_Offline;
                }

                // The interval counts from construction, so the first collection can happen on the
                // first tick after 10 seconds.
                if (DateTime.Now.Subtract(this.LastExecuteGcTime).TotalSeconds > 10.0)
                {
                    GC.Collect();
                    this.LastExecuteGcTime = DateTime.Now;
                }

                // Re-arms the one-shot timer only after this tick's work, including any message
                // box, has finished.
                this.timer.Enabled = !(this.StopTimer);
            }),
            new Object[0]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void Online()
        {
            #region Do some checks.

            Exception exception = null;

            try
            {
                // Sets the port that every later ScopeComMgr uses; a failure is kept in exception
                // and does not stop the steps below.
                ScopeComMgr.ComMgrServerPort = new ComMgrServerPort(Application.Current.MainWindow).ComMgrPort;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            #endregion
            #region If tracer configs are valid.

            UInt32[] bitDevices = null, wordDevices = null, realDevices = null;

            // A failed read leaves the lists null, which counts below as no configured devices.
            UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);

            TracerSamplingConfig sampleConfig = UploadSampleParam();
            Boolean bHasDevices = (bitDevices != null && bitDevices.Length != 0) || (wordDevices != null && wordDevices.Length != 0) || (realDevices != null && realDevices.Length != 0);

            #endregion
            #region Check tracer state.

            // The PLC's own state, not the page, decides which branch runs.
            DataTracerProtocol.TracerActionOrState state = GetMachineState();

            // For a stopped PLC the tracer ends in Stop on every path; with no devices the user
            // may first download the page configuration.
            if (state == DataTracerProtocol.TracerActionOrState.ActSt_Stop)
            {
                if (bHasDevices == false)
                {
                    var msgBoxRet = MessageBox.Show(
                        App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_ConfirmDownloadConfigForPLCNotConfigured.ToString()),
                        App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Confirmation.ToString()),
                        MessageBoxButton.OKCancel);

                    if (msgBoxRet == MessageBoxResult.OK)
                        DownloadAllConfig();
                    else
                    {
                        ToDo = TracerToDo.TracerToDo_Stop;
                        return;
                    }
                }

                ToDo = TracerToDo.TracerToDo_Stop;
            }
            else
            {
                // A running PLC without a device configuration cannot be traced, so the tracer
                // goes to Stop, which also sends the stop action.
                if (bHasDevices == false)
                {
                    MessageBox.Show("Abnormal PLC state, the state will be changed to stop.");

                    ToDo = TracerToDo.TracerToDo_Stop;
                }
                else
                {
                    UInt32[] pageBitDevices = null, pageWordDevices = null, pageRealDevices = null;
                    TracerSamplingConfig pageSampleConfig = null;

                    try
                    {
                        GetDeviceAddr.Invoke(ref pageBitDevices, ref pageWordDevices, ref pageRealDevices);
                        pageSampleConfig = GetSamplingConfig.Invoke();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    // In auto mode only the device lists are compared, since both configs are
                    // nulled and two nulls compare equal.
                    if (state == DataTracerProtocol.TracerActionOrState.ActSt_AutoModeRun) // at auto mode.
                    {
                        pageSampleConfig = null;
                        sampleConfig = null; // ignore checking sample config. no matter what the trigger state is.
                    }

                    // A mismatch lets the user load the PLC's configuration into the page or
                    // cancel; cancelling sets Stop, which sends the stop action and halts the
                    // running PLC tracer.
                    SampleParams plcSampleParams = new SampleParams(bitDevices, wordDevices, realDevices, sampleConfig);
                    SampleParams pageSampleParams = new SampleParams(pageBitDevices, pageWordDevices, pageRealDevices, pageSampleConfig);

                    if (plcSampleParams.CompareTo(pageSampleParams) != 0)
                    {
                        var msgBoxRet = MessageBox.Show(
                            App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_ConfirmUploadPLCConfigForDifferentConfigs.ToString()),
                            App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Confirmation.ToString()),
                            MessageBoxButton.OKCancel);

                        if (msgBoxRet == MessageBoxResult.OK)
                            UpdateSampleParamPage.Invoke(bitDevices, wordDevices, realDevices, sampleConfig);
                        else
                        {
                            ToDo = TracerToDo.TracerToDo_Stop;
                            return;
                        }
                    } // eof if

                    // A PLC already running or triggered in trigger mode is followed in the
                    // one-shot trigger mode.
                    if (state == DataTracerProtocol.TracerActionOrState.ActSt_TriggerModeRun || state == DataTracerProtocol.TracerActionOrState.St_IsTriggered)
                    {
                        Boolean onOffline = false, autoMode = false, oneTrigMode = false, contTrigMode = false;

                        GetBtnIsPressedValues.Invoke(ref onOffline, ref autoMode, ref oneTrigMode, ref contTrigMode);

                        // As for auto mode below: press the button on this tick, follow the mode on the next.
                        if (!oneTrigMode)
                            OneShotTriggerUIBehavior.Invoke();
                        else
                            ToDo = TracerToDo.TracerToDo_TriggerMode;
                    }
                    else if (state == DataTracerProtocol.TracerActionOrState.ActSt_AutoModeRun)
                    {
                        Boolean onOffline = false, autoMode = false, oneTrigMode = false, contTrigMode = false;

                        GetBtnIsPressedValues.Invoke(ref onOffline, ref autoMode, ref oneTrigMode, ref contTrigMode);

                        if (!autoMode)
                            AutoModeUIBehavior.Invoke();
                        else
                            ToDo = TracerToDo.TracerToDo_AutoMode;
                    }
                    else
                    {
                        // Any other state ends in the generic catch of the timer, which shows the
                        // message and goes offline.
                        throw (new Exception("cannot recognize tracer state..."));
                    }
                } // eof if...
            } // eof if...else...

            #endregion
        }

        private void CompareConfigAndSwitchTo(TracerToDo toToDo)
        {
            #region Check whether config is valid.

            UInt32[] bitDevices = null, wordDevices = null, realDevices = null;

            UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);

            TracerSamplingConfig sampleConfig = UploadSampleParam();
            Boolean bHasDevices = (bitDevices != null && bitDevices.Length != 0) || (wordDevices != null && wordDevices.Length != 0) || (realDevices != null && realDevices.Length != 0);

            if (bHasDevices == false)
            {
                var msgBoxRet = MessageBox.Show(
                    App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_ConfirmDownloadConfigForPLCNotConfigured.ToString()),
                    App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Confirmation.ToString()),
                    MessageBoxButton.OKCancel);

                if (msgBoxRet == MessageBoxResult.OK)
                {
                    DownloadAllConfig();

                    // Compare below with what the controller holds now, not with the empty lists
                    // read before the download.
                    UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
                    sampleConfig = UploadSampleParam();
                }
                else
                {
                    ToDo = TracerToDo.TracerToDo_Stop;
                    return;
                }
            }

            // Page read failures are swallowed, leaving nulls, which SampleParams treats as empty
            // lists and a missing config.
            UInt32[] pageBitDevices = null, pageWordDevices = null, pageRealDevices = null;
            TracerSamplingConfig pageSampleConfig = null;

            try
            {
                GetDeviceAddr.Invoke(ref pageBitDevices, ref pageWordDevices, ref pageRealDevices);
                pageSampleConfig = GetSamplingConfig.Invoke();
            }
            catch (Exception)
            {
            }

            #endregion
            #region Check whether the config is modified.

            // Auto mode ignores sampling settings, so only device lists decide whether the configs
            // differ.
            if (toToDo == TracerToDo.TracerToDo_AutoMode)
            {
                pageSampleConfig = null;
                sampleConfig = null; // No need to check and enforce to modify sampleConfig, Because in auto mode, sample count and post time is not needed any longer.
            }

            SampleParams plcSampleParams = new SampleParams(bitDevices, wordDevices, realDevices, sampleConfig);
            SampleParams pageSampleParams = new SampleParams(pageBitDevices, pageWordDevices, pageRealDevices, pageSampleConfig);

            if (plcSampleParams.CompareTo(pageSampleParams) != 0)
            {
                var msgBoxRet = MessageBox.Show(
                    App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_ConfirmUploadPLCConfigForDifferentConfigs.ToString()),
                    App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Confirmation.ToString()),
                    MessageBoxButton.OKCancel);

                if (msgBoxRet == MessageBoxResult.OK) // 编辑载入
                    UpdateSampleParamPage.Invoke(bitDevices, wordDevices, realDevices, sampleConfig);
                else
                {
                    ToDo = TracerToDo.TracerToDo_Stop;
                    return;
                }
            }

            #endregion
            #region Get tracer state and convert its state.

            // Example: AutoMode maps to ActSt_AutoModeRun and TriggerMode to ActSt_TriggerModeRun.
            DataTracerProtocol.TracerActionOrState toState = DataTracerProtocol.TracerActionOrState.ActSt_AutoModeRun;

            if (toToDo == TracerToDo.TracerToDo_AutoMode)
                toState = DataTracerProtocol.TracerActionOrState.ActSt_AutoModeRun;
            else
                toState = DataTracerProtocol.TracerActionOrState.ActSt_TriggerModeRun;

            // The run command is sent only when the PLC is stopped; a PLC already running in
            // either mode gets no command here.
            DataTracerProtocol.TracerActionOrState state = GetMachineState();

            if (state == DataTracerProtocol.TracerActionOrState.ActSt_Stop)
                SwitchStateTo(toState);

            #endregion

            // The trigger line is hidden until UploadTriggeredDeviceValue plots a triggered buffer
            // and shows it again.
            SetTriggerLine.Invoke(false);

            ToDo = toToDo;
            FitToScopeView.Invoke(null);
        }

        /// <summary>
        /// filePath has no extension: settings come from filePath.ini and the device table from the
        /// CSV file filePath.ptg. A fresh ConfigFromISP replaces the old one before reading, so a
        /// failure leaves a partly filled config. Any exception is turned into a ScopeApException
        /// for an invalid config file.
        /// </summary>
        public void SetComMgrConfigAndDeviceTable(String filePath)
        {
            try
            {
                String iniFile = filePath + ".ini";
                String ptgFile = filePath + ".ptg";

                this.configFromISP = new ConfigFromISP();

                RWIniFile iniRW = new RWIniFile();
                this.configFromISP.IspLanguage = iniRW.ReadValue("PRJ_DATA", "LANG", iniFile).Trim();
                this.configFromISP.DriverID = iniRW.ReadValue("COM_MAN", "DRIVER_ID", iniFile).Trim();
                this.configFromISP.DriverName = iniRW.ReadValue("COM_MAN", "DRIVER_NAME", iniFile).Trim();
                this.configFromISP.PLC_IP = iniRW.ReadValue("COM_MAN", "TARGET_IP", iniFile).Trim();

                RWCsvFile csvRW = new RWCsvFile();
                // A null result returns early with the INI settings kept and no device rows added.
                List<String[]> strList = csvRW.ReadValues(ptgFile);

                if (strList == null)
                    return;

                // Columns 1, 2, 3 and 5 are used. A row with an unknown type in column 3, a blank
                // address in column 2, or fewer than 4 columns is skipped; a row that passes but
                // lacks column 5 throws and fails the whole load.
                foreach (String[] cols in strList)
                {
                    Boolean bPassed = true;

                    try
                    {
                        ChkSrcDataType(cols[3]);

                        if (cols[2].Trim().Length == 0)
                            throw (new Exception("Addr was not allocated."));
                    }
                    catch (Exception)
                    {
                        bPassed = false;
                    }

                    // 若地址类型不被支持, 则跳过此行
                    if (!bPassed)
                        continue;

                    Boolean bAutoAlloc = IsAutoAllocRegister(cols[2]);

                    this.configFromISP.DeviceTable.Add(new DeviceTableData(cols[1], cols[2], cols[3], cols[5], bAutoAlloc));
                } // eof foreach
            }
            catch (Exception)
            {
                throw new ScopeApException(ScopeDTracerLangMsgKey.CFG_DATATRACER_CONFIG_FILE_INVALID, new String[0]);
            }
        }

        /// <summary>
        /// Case-insensitive prefix test: w100 and U2 give true, D100 and null give false.
        /// </summary>
        private Boolean IsAutoAllocRegister(String registerName)
        {
            if (registerName != null)
                return (registerName.StartsWith("W", StringComparison.OrdinalIgnoreCase) || registerName.StartsWith("U", StringComparison.OrdinalIgnoreCase));
            else
                return (false);
        }

        /// <summary>
        /// Maps type names case-insensitively, e.g. int gives Type_Word, dint gives Type_DWord,
        /// real gives Type_Real. Unknown names throw, which SetComMgrConfigAndDeviceTable uses to
        /// skip rows; a null name throws NullReferenceException.
        /// </summary>
        public DeviceInfo.DeviceDataType ChkSrcDataType(String dataType)
        {
            if (dataType.Equals("BOOL", StringComparison.OrdinalIgnoreCase))
                return (DeviceInfo.DeviceDataType.Type_Bit);
            else if (dataType.Equals("WORD", StringComparison.OrdinalIgnoreCase) || dataType.Equals("INT", StringComparison.OrdinalIgnoreCase)
                        || dataType.Equals("COUNTER", StringComparison.OrdinalIgnoreCase) || dataType.Equals("TIMER", StringComparison.OrdinalIgnoreCase))
                return (DeviceInfo.DeviceDataType.Type_Word);
            else if (dataType.Equals("DWORD", StringComparison.OrdinalIgnoreCase) || dataType.Equals("DINT", StringComparison.OrdinalIgnoreCase)
                        || dataType.Equals("HCOUNTER", StringComparison.OrdinalIgnoreCase))
                return (DeviceInfo.DeviceDataType.Type_DWord);
            else if (dataType.Equals("REAL", StringComparison.OrdinalIgnoreCase))
                return (DeviceInfo.DeviceDataType.Type_Real);
            else
                throw (new Exception("Not Recognized DataType"));
        }
    }
}
