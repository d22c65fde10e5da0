using System;
using System.Collections;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using OscilloscopeBase.Model;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.General;
using System.Collections.Specialized;
using OscilloscopeBase.Communication;
using System.Collections.Generic;
using OscilloscopeBase.Utilities;
using OscilloscopeBase.Model.DataClass;
using System.Timers;

namespace Prj_DataLogger.Model
{
    public class DataLogger
    {
        #region some const value
        /// <summary>
        /// Total sample budget shared by all devices; SamplePointsPerDevice divides it.
        /// </summary>
        public const int Max_Total_Sample_Points = 32768;
        /// <summary>
        /// Upper bound reported through MaxSamplePeriod.
        /// </summary>
        public const int Max_Total_Sample_Period = 65535;
        public const int MaxDevice = 20;

        /// <summary>
        /// The budget is split with integer division, so 3 devices get 32768 / 3 = 10922 points
        /// each and the 2 left over go unused. With no devices the whole 32768 is reported.
        /// </summary>
        public int SamplePointsPerDevice
        {
            get
            {
                if (deviceMap.Count > 0)
                    return Max_Total_Sample_Points / deviceMap.Count;
                else
                    return Max_Total_Sample_Points;
            }
        }
        public int MaxSamplePeriod { get { return Max_Total_Sample_Period; } }
        #endregion

        #region member variable
        /// <summary>
        /// Owns the chart channels and axes; most chart-related members of this class forward to
        /// it.
        /// </summary>
        private ScopeChannelMgr mgr = null;
        /// <summary>
        /// Current request or state handled by timer_Tick. It starts at Offline, so ticks do
        /// nothing until a caller asks for Online.
        /// </summary>
        private LoggerToDo toDo = LoggerToDo.LoggerToDo_Offline;
        /// <summary>
        /// Keyed by the name from GetCompositeSymbolName, with a ScopeDevice as each value.
        /// Insertion order matters because CalcDeviceIndex walks the map in order.
        /// </summary>
        private OrderedDictionary deviceMap = null;
        /// <summary>
        /// Stays null until SetComMgrConfigAndDeviceTable runs; GetComMgr uses built-in defaults
        /// while it is null.
        /// </summary>
        private ConfigFromISP configFromISP = null;
        #endregion

        /// <summary>
        /// Hides the legend and builds the channel manager on a date-time X axis. It then starts a
        /// 1 ms timer with AutoReset off, so timer_Tick fires once and re-enables the timer at its
        /// own end. A tick that arrives before SetUIHandler is called raises no events, because the
        /// Offline case does nothing.
        /// </summary>
        public DataLogger(ChartPlotter plotter)
        {
            plotter.Legend.Visibility = Visibility.Hidden;
            mgr = new ScopeChannelMgr(plotter, AvailableHorizAxis.DateTimeAxis);
            deviceMap = new OrderedDictionary();
            timer = new Timer(1);
            timer.Elapsed += new ElapsedEventHandler(timer_Tick);
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        /// <summary>
        /// The SwitchTo* values, UploadSampleParams, DownloadSampleParams and UploadRecords are
        /// requests that timer_Tick handles on one tick and then replaces. Stop, RecordingMode,
        /// AutoMode and WriteToMemoryCard are polled on every tick. These numbers are never sent to
        /// the PLC; the code maps them to DataLoggerProtocol states where needed.
        /// </summary>
        public enum LoggerToDo
        {
            LoggerToDo_Offline = 0,
            LoggerToDo_Online = 1,
            LoggerToDo_SwitchToStop = 2,
            LoggerToDo_SwitchToRecordingMode = 3,
            LoggerToDo_SwitchToAutoMode = 4,
            LoggerToDo_SwitchToUploadRecords = 5,
            LoggerToDo_SwitchToWriteToMemoryCard = 6,
            LoggerToDo_UploadSampleParams = 7,
            LoggerToDo_DownloadSampleParams = 8,
            LoggerToDo_Stop = 9,
            LoggerToDo_RecordingMode = 10,
            LoggerToDo_UploadRecords = 11,
            LoggerToDo_AutoMode = 12,
            LoggerToDo_WriteToMemoryCard = 13,
        }

        #region correspond to pro's concept and operations
        /// <summary>
        /// The setter always runs on the UI thread through Dispatcher.Invoke, so a caller on the
        /// timer thread blocks until it finishes. Offline and Online both run the offline UI
        /// handler. Stop first commands the PLC to stop, then re-runs the recording or auto UI
        /// behaviour for whichever of those buttons reads as pressed. The field is written last,
        /// after those side effects.
        /// </summary>
        public LoggerToDo ToDo
        {
            get { return toDo; }
            set
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (value == LoggerToDo.LoggerToDo_Offline || value == LoggerToDo.LoggerToDo_Online)
                    {
                        OnOfflineUIBehavior();
                    }
                    else if (value == LoggerToDo.LoggerToDo_Stop)
                    {
                        // Failing to reach the PLC must not block the state change, so the
                        // exception is dropped and Stop is still stored below.
                        try
                        {
                            SwitchStateTo(DataLoggerProtocol.LoggerActionOrState.ActSt_Stop);
                        }
                        catch (Exception) { }

                        bool onOffline = false, autoMode = false, recordingMode = false;
                        GetBtnIsPressedValues(ref onOffline, ref autoMode, ref recordingMode);
                        if (recordingMode)
                            RecordingModeUIBehavior();
                        if (autoMode)
                            AutoModeUIBehavior();
                    }
                    toDo = value;
                }));
            }
        }
        public int XAxisDivSpan
        {
            get { return mgr.GetXDivSpan(); }
            set { mgr.SetXDivSpan(value); }
        }
        public AvailableHorizAxis UsingHorizAxis
        {
            get { return mgr.UsingHorizAxis; }
            set { mgr.UsingHorizAxis = value; }
        }

        public List<ScopeChannel> ChannelPool
        {
            get { return mgr.Pool; }
        }

        /// <summary>
        /// Returns the live map, not a copy. CalcDeviceIndex swaps in a new instance, so a
        /// reference taken before it runs no longer reflects later changes.
        /// </summary>
        public OrderedDictionary DeviceMap
        {
            get { return deviceMap; }
        }

        public ConfigFromISP IspConfig
        {
            get { return configFromISP; }
        }

        public void SetYAxis(double divSpan, bool usingBoolYAxis)
        {
            mgr.SetYDivSpan(divSpan, usingBoolYAxis);
        }
        #endregion

        #region binding UI module's Event Handler
        /// <summary>
        /// These private events are filled only by SetUIHandler and raised without a null check.
        /// Raising one before a handler is attached throws NullReferenceException.
        /// </summary>
        private delegate bool FitToScopeViewHandler(object sender);
        private event FitToScopeViewHandler FitToScopeView;

        private delegate void ShowMessageHandler(string msg);
        private event ShowMessageHandler ShowMessage;

        /// <summary>
        /// disableProportionAndShift defaults to false. CompareConfigAndSwitchTo passes true only
        /// when the target is auto mode.
        /// </summary>
        private delegate void UpdateSampleParamPageHandler(uint[] bitDevices, uint[] wordDevices, uint[] realDevices, LoggerSamplingConfig config, bool disableProportionAndShift = false);
        private event UpdateSampleParamPageHandler UpdateSampleParamPage;

        /// <summary>
        /// Handlers fill the three arrays by reference; every caller here starts them as null.
        /// </summary>
        private delegate void GetDeviceAddrHandler(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices);
        private event GetDeviceAddrHandler GetDeviceAddr;

        private delegate LoggerSamplingConfig GetSamplingConfigHandler();
        private event GetSamplingConfigHandler GetSamplingConfig;

        /// <summary>
        /// Parameter order is on/offline, auto, then recording, and callers must pass their flags
        /// in that order.
        /// </summary>
        private delegate void GetBtnIsPressedValuesHandler(ref bool onOffline, ref bool autoMode, ref bool recordingMode);
        private event GetBtnIsPressedValuesHandler GetBtnIsPressedValues;

        private delegate void UpdateMeasurementValuesHandler();
        private event UpdateMeasurementValuesHandler UpdateMeasurementValues;

        private delegate void SetProcessStatusPanelVisibilityHandler(bool isVisible, string msg = "");
        private event SetProcessStatusPanelVisibilityHandler SetProcessStatusPanelVisibility;

        private delegate void UpdateCBUsingYAxisHandler();
        private event UpdateCBUsingYAxisHandler UpdateCBUsingYAxis;

        private delegate void OnOfflineUIBehaviorHandler();
        private event OnOfflineUIBehaviorHandler OnOfflineUIBehavior;

        private delegate void RecordingModeUIBehaviorHandler();
        private event RecordingModeUIBehaviorHandler RecordingModeUIBehavior;

        private delegate void AutoModeUIBehaviorHandler();
        private event AutoModeUIBehaviorHandler AutoModeUIBehavior;

        #endregion

        #region public operation
        /// <summary>
        /// A null handler is ignored. Each call adds the handler's methods again without removing
        /// earlier ones, so two calls make every event run twice. For events that return a value,
        /// such as GetSamplingConfig, the caller then gets only the last handler's result.
        /// </summary>
        public void SetUIHandler(ILoggerUIHandle handler)
        {
            if (handler == null)
                return;
            FitToScopeView += handler.FitToScopeView;
            ShowMessage += handler.ShowMessage;
            UpdateSampleParamPage += handler.UpdateSampleParamPage;
            GetDeviceAddr += handler.GetDeviceAddr;
            GetSamplingConfig += handler.GetSamplingConfig;
            GetBtnIsPressedValues += handler.GetBtnIsPressedValues;
            UpdateMeasurementValues += handler.UpdateMeasurementValues;
            SetProcessStatusPanelVisibility += handler.SetProcessStatusPanelVisibility;
            UpdateCBUsingYAxis += handler.UpdateCBUsingYAxis;
            OnOfflineUIBehavior += handler.OnOfflineUIBehavior;
            RecordingModeUIBehavior += handler.RecordingModeUIBehavior;
            AutoModeUIBehavior += handler.AutoModeUIBehavior;
        }

        public List<Point>[] GetOriginChannelPoints()
        {
            return mgr.GetOriginChannelPoints();
        }

        public void RedrawChart()
        {
            mgr.RedrawChart();
        }

        public Hashtable AutoSeparateChannels()
        {
            return mgr.AutoSeparateChannels();
        }
        public Hashtable AutoMergeChannels()
        {
            return mgr.AutoMergeChannels();
        }

        public void ClearAllChannels()
        {
            mgr.ClearAllChannels();
        }

        public void Reset()
        {
            mgr.Reset();
            deviceMap.Clear();
        }

        /// <summary>
        /// Builds the key a device is stored under. Only sampleSrcNo enters it, so source 3 gives
        /// SampleSrc_3 whatever symbolName is.
        /// </summary>
        public string GetCompositeSymbolName(int sampleSrcNo, string symbolName)
        {
            return string.Format("SampleSrc_{0}", sampleSrcNo);
        }

        /// <summary>
        /// Bit devices get a boolean channel; every other type gets a numeric one. The channel is
        /// added to the manager before the map entry. OrderedDictionary.Add throws
        /// ArgumentException on a key already present, so a second device with the same sampleSrcNo
        /// throws after its channel was created. DeviceIndex is not assigned here, so call
        /// CalcDeviceIndex once all devices are added.
        /// </summary>
        public ScopeChannel AddDataDevice(DeviceInfo.DeviceDataType dataType, int sampleSrcNo, string symbolName, string deviceName, Color lineColor)
        {
            ScopeChannel.ScopeChannelType channelType 
                = (dataType == DeviceInfo.DeviceDataType.Type_Bit) ? ScopeChannel.ScopeChannelType.ScopeChannelBool : ScopeChannel.ScopeChannelType.ScopeChannelNumeric;
            string compositeSymbolName = GetCompositeSymbolName(sampleSrcNo, symbolName);
            
            ScopeChannel channel = mgr.AddOneChannel(channelType, compositeSymbolName, lineColor);
            DeviceInfo deviceInfo = new DeviceInfo(dataType, symbolName, deviceName);
            deviceMap.Add(compositeSymbolName, new ScopeDevice(deviceInfo, channel));
            return channel;
        }

        /// <summary>
        /// Rebuilds the map grouped by type in the order Bit, Word, DWord, Real, keeping insertion
        /// order within each type, and numbers the devices 0, 1, 2 in that new order. For example,
        /// w1 (Word), b1 (Bit), r1 (Real), b2 (Bit) become b1=0, b2=1, w1=2, r1=3. An entry of any
        /// other type is left out of the new map.
        /// </summary>
        public void CalcDeviceIndex()
        {
            if (deviceMap == null)
                return;
            DeviceInfo.DeviceDataType[] types = new DeviceInfo.DeviceDataType[] { 
            DeviceInfo.DeviceDataType.Type_Bit, 
            DeviceInfo.DeviceDataType.Type_Word, 
            DeviceInfo.DeviceDataType.Type_DWord, 
            DeviceInfo.DeviceDataType.Type_Real};

            OrderedDictionary newMap = new OrderedDictionary();
            short deviceIndex = 0;
            foreach (DeviceInfo.DeviceDataType type in types)
            {
                foreach (DictionaryEntry pair in deviceMap)
                {
                    string key = (string)pair.Key;
                    ScopeDevice sDevice = (ScopeDevice)pair.Value;
                    if (sDevice.DeviceInfo.DataType == type)
                    {
                        sDevice.DeviceInfo.DeviceIndex = deviceIndex++;
                        newMap.Add(key, sDevice);
                    }
                }
            }
            // The map object is replaced rather than edited in place; references obtained earlier
            // from DeviceMap keep the old order.
            deviceMap = newMap;
        }

        /// <summary>
        /// Subscribes the callback to the manager's viewport event. Null is ignored, and calling
        /// again adds the callback a second time.
        /// </summary>
        public void SetDisplayViewport(ScopeChannelMgr.SetDisplayRect callBack)
        {
            if (callBack != null)
            {
                mgr.SetDisplayViewport += callBack;
            }
        }
        #endregion

        #region com with plc in script level

        /// <summary>
        /// Sends the get-state action over its own connection, closes it and returns the parsed
        /// state and record count. Stop, recording and memory-card states all poll through this
        /// call.
        /// </summary>
        public DataLoggerProtocol.LoggerInfo GetMachineState()
        {
            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0000ReqPacket(DataLoggerProtocol.LoggerActionOrState.Act_GetLoggerState);
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();
            return dlp.ParseFunc42xxAct0000Resp(responsePacket);
        }

        /// <summary>
        /// Starts from built-in defaults for driver name and target and overrides each with
        /// IspConfig only when that value is non-blank. A PLC_IP equal to the all-zero address
        /// counts as unset, like a blank one. driverID stays empty without a config; when a config
        /// exists it is copied as is.
        /// </summary>
        private ScopeComMgr GetComMgr()
        {
            
            string driverName = "AS300";
            string driverID = "";
            string targetIP = "127.0.0.1";
            if (IspConfig != null && IspConfig.DriverName != null && IspConfig.DriverName.Trim().Length > 0)
                driverName = IspConfig.DriverName;
            if (IspConfig != null && IspConfig.PLC_IP != null && IspConfig.PLC_IP.Trim().Length > 0
                && !IspConfig.PLC_IP.Equals("0.0.0.0", StringComparison.OrdinalIgnoreCase))
                targetIP = IspConfig.PLC_IP;
            if (IspConfig != null)
                driverID = IspConfig.DriverID;
           

            return ScopeComMgr.GetUsbVirtualComMgr(driverName, driverID, targetIP, null);
        }

        /// <summary>
        /// Sends one action or state request and discards the parsed reply. A caller learns of a
        /// failure only through an exception thrown while sending, receiving or parsing.
        /// </summary>
        private void SwitchStateTo(DataLoggerProtocol.LoggerActionOrState toState)
        {
            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0000ReqPacket(toState);
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();
            dlp.ParseFunc42xxAct0000Resp(responsePacket);
        }

        /// <summary>
        /// Runs on the UI thread because the device lists and sampling config come from UI
        /// handlers. Addresses are downloaded before sampling parameters. Any exception inside the
        /// delegate becomes a message string, and a ScopeApException keeps its localized text. The
        /// message is rethrown below, so callers on either thread see one exception type.
        /// </summary>
        private void DownloadAllConfig()
        {
            string exceptionMsg = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    uint[] bitDevices = null, wordDevices = null, realDevices = null;
                    GetDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
                    LoggerSamplingConfig config = GetSamplingConfig();
                    DownloadDeviceAddr(bitDevices, wordDevices, realDevices);
                    DownloadSampleParam(config);

                    ShowMessage(App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_DownloadSampleParamsSuccessfully.ToString()));
                }
                catch (ScopeApException sae)
                {
                    exceptionMsg = sae.MsgInCurrentLanguage;
                }
                catch (Exception e)
                {
                    exceptionMsg = e.Message;
                }
            }));
            // The throw comes after Invoke returns, so it surfaces on the calling thread rather
            // than on the dispatcher.
            if (exceptionMsg != null)
                throw new ScopeApException(exceptionMsg);
        }

        /// <summary>
        /// Null lists become empty arrays, so the packet builder always receives three arrays.
        /// </summary>
        public void DownloadDeviceAddr(uint[] bitDevices, uint[] wordDevices, uint[] realDevices)
        {
            if (bitDevices == null)
                bitDevices = new uint[] { };
            if (wordDevices == null)
                wordDevices = new uint[] { };
            if (realDevices == null)
                realDevices = new uint[] { };

            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0001ReqPacket(
                bitDevices, wordDevices, realDevices);
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();
            dlp.ParseFunc42xxAct0001Resp(responsePacket);
        }

        /// <summary>
        /// Same one-exchange pattern as DownloadDeviceAddr, sending the sampling config; the parsed
        /// reply is not kept.
        /// </summary>
        public void DownloadSampleParam(LoggerSamplingConfig samplingConfig)
        {
            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0002ReqPacket(samplingConfig);
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();
            dlp.ParseFunc42xxAct0002Resp(responsePacket);
        }

        /// <summary>
        /// Shows the name followed by the bytes as hyphen-separated hex pairs, so {0x01, 0xAB}
        /// appears as 01-AB.
        /// </summary>
        private void PrintByteArrayInHex(string byteArrName, byte[] b)
        {
            MessageBox.Show(byteArrName + ", " + BitConverter.ToString(b));
        }

        /// <summary>
        /// Any failure, including a failed connection, is swallowed. Callers pass null arrays and
        /// then test for at least one non-empty list. An upload that fails before parsing leaves
        /// all three null, which reads as a PLC with no configured devices.
        /// </summary>
        public void UploadDeviceAddr(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices)
        {
            try
            {
                DataLoggerProtocol dlp = new DataLoggerProtocol();
                byte[] reqPacket = dlp.GenFunc42xxAct0003ReqPacket();
                ScopeComMgr comMgr = GetComMgr();
                comMgr.SendReq(reqPacket);
                byte[] responsePacket = comMgr.GetResp();
                comMgr.Close();
                dlp.ParseFunc42xxAct0003Resp(responsePacket, ref bitDevices, ref wordDevices, ref realDevices);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any failure; the callers' success checks treat null
        /// as not configured.
        /// </summary>
        public LoggerSamplingConfig UploadSampleParam()
        {
            LoggerSamplingConfig config;
            try
            {
                DataLoggerProtocol dlp = new DataLoggerProtocol();
                byte[] reqPacket = dlp.GenFunc42xxAct0004ReqPacket();
                ScopeComMgr comMgr = GetComMgr();
                comMgr.SendReq(reqPacket);
                byte[] responsePacket = comMgr.GetResp();
                comMgr.Close();
                config = dlp.ParseFunc42xxAct0004Resp(responsePacket);
            }
            catch (Exception)
            {
                config = null;
            }
            return config;
        }

        /// <summary>
        /// Puts the PLC into upload mode and throws a localized ScopeApException if it reports no
        /// records. It then reads the first record time and the sampling period. For each device in
        /// map order it requests records by DeviceIndex until a reply reports none remaining,
        /// plotting each value at a time set by its position. At the end it adds one zero dot per
        /// sample of the last device to the parent channel.
        /// </summary>
        public void UploadRecordsOfDeviceValue()
        {
            SwitchStateTo(DataLoggerProtocol.LoggerActionOrState.Act_StartToUploadRecords);
            DataLoggerProtocol.LoggerInfo loggerInfo = GetMachineState();
            if (loggerInfo.RecordCount <= 0)
            {
                throw new ScopeApException(ScopeDLoggerLangMsgKey.Msg_NoRecordedRecords);
            }

            DateTime timeOfFirstRecord = UploadFirstRecordTime();
            LoggerSamplingConfig samplingConfig = null;
            // The period comes from the UI page, not from the PLC, so time spacing follows
            // whatever the page shows.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                samplingConfig = GetSamplingConfig();
            }));
            // SamplingPeriod is in ms. Sample k of a device is placed at the first record time
            // plus k * period, so with a 500 ms period the fifth sample (k = 4) lands 2 s after
            // the first.
            double timePeriod = samplingConfig.SamplingPeriod;
            // Created on the UI thread and used only for ConvertToDouble, which turns each
            // DateTime into the chart's X value.
            HorizontalDateTimeAxis dateTimeAxis = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                dateTimeAxis = new HorizontalDateTimeAxis();
            }));

            // counter restarts at 0 for each device, so after the loop it holds only the last
            // device's sample count. That count sets how many parent dots are added at the end.
            int counter = 0;

            //foreach ScopeDevice
            var deviceList = DeviceMap.Cast<DictionaryEntry>().Select(entry => new KeyValuePair<string, ScopeDevice>((string)entry.Key, (ScopeDevice)entry.Value));
            // The non-generic entries are projected to typed pairs; they are enumerated in the
            // order CalcDeviceIndex left.
            foreach (KeyValuePair<string, ScopeDevice> pair in deviceList)
            {
                DataLoggerProtocol dlp = new DataLoggerProtocol();
                // The device index is sent as a 16-bit value, and devices are fetched one at a
                // time.
                byte[] reqPacket = dlp.GenFunc42xxAct0005ReqPacket((UInt16)pair.Value.DeviceInfo.DeviceIndex);
                // One manager per device; it is closed after each reply and again in the catch.
                ScopeComMgr scopeComMgr = GetComMgr();
                try
                {
                    bool continueFlag = true;
                    counter = 0;
                    while (continueFlag)
                    {
                        scopeComMgr.SendReq(reqPacket);
                        byte[] responsePacket = scopeComMgr.GetResp();
                        scopeComMgr.Close();

                        DeviceInfo.DeviceDataType type = pair.Value.DeviceInfo.DataType;
                        bool[] bResolveList = null;
                        int[] wdResolveList = null;
                        float[] fResolveList = null;
                        int remainRecordCount = 0;
                        // Only the list that matches the device type is checked below.
                        // remainRecordCount reports how many records are still pending.
                        dlp.ParseFunc42xxAct0005Resp(responsePacket, type,
                            ref bResolveList, ref wdResolveList, ref fResolveList, ref remainRecordCount);
                        // A reply with no records remaining ends the loop. Its lists are still plotted if
                        // they are non-null.
                        continueFlag = remainRecordCount > 0;
                        var ch = pair.Value.Channel;
                        if (type == DeviceInfo.DeviceDataType.Type_Bit)
                        {
                            if (bResolveList == null)
                                throw new Exception("bR");
                            foreach (bool b in bResolveList)
                            {
                                // Invoke runs the lambda before returning, so the captured counter
                                // still holds this sample's position when the X value is computed.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ch.AddOneDot(dateTimeAxis.ConvertToDouble(timeOfFirstRecord.AddMilliseconds(counter * timePeriod)), b ? 1 : 0);
                                }));
                                counter++;
                            }
                        }
                        else if (type == DeviceInfo.DeviceDataType.Type_Word || type == DeviceInfo.DeviceDataType.Type_DWord)
                        {
                            // Word and DWord devices both read the int list; a missing list throws
                            // a plain exception.
                            if (wdResolveList == null)
                                throw new Exception("wR");
                            foreach (int w in wdResolveList)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ch.AddOneDot(dateTimeAxis.ConvertToDouble(timeOfFirstRecord.AddMilliseconds(counter * timePeriod)), w);
                                }));
                                counter++;
                            }
                        }
                        else if (type == DeviceInfo.DeviceDataType.Type_Real)
                        {
                            // Real devices read the float list and fail the same way when it is
                            // missing.
                            if (fResolveList == null)
                                throw new Exception("rR");

                            foreach (float r in fResolveList)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ch.AddOneDot(dateTimeAxis.ConvertToDouble(timeOfFirstRecord.AddMilliseconds(counter * timePeriod)), r);
                                }));
                                counter++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The manager is closed before rethrowing to timer_Tick, whose catch moves the
                    // logger to Offline. Devices after the failing one are not fetched.
                    scopeComMgr.Close();
                    throw ex;
                }
            }
            ScopeChannel parentChannel = FindChannel(ScopeChannelMgr.ParentChannelName);
            // Each lambda captures i, and Invoke completes before the loop advances. With a 200 ms
            // period, i = 10 therefore lands 2 s after the first record.
            for (int i = 0; i < counter; i++)
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    parentChannel.AddOneDot(dateTimeAxis.ConvertToDouble(timeOfFirstRecord.AddMilliseconds(i * timePeriod)), 0);
                }));
        }

        /// <summary>
        /// Converts each channel's max and min into parent Y-axis units and keeps the overall
        /// extremes. Channels spanning [0, 5] and [-2, 3] after conversion give yMin = -2 and yMax
        /// = 5. If a conversion throws, the method returns at once and both outputs keep their
        /// incoming values. An empty map writes Double.MaxValue to yMin and Double.MinValue to
        /// yMax.
        /// </summary>
        public void GetFitYAxisMinMax(ref double yMin, ref double yMax)
        {
            // Double.MinValue is the most negative double, not the smallest positive one, so any
            // real maximum replaces it.
            double min = Double.MaxValue;
            double max = Double.MinValue;
            foreach (DictionaryEntry entry in deviceMap)
            {
                ScopeDevice sd = entry.Value as ScopeDevice;
                ScopeChannel channel = sd.Channel;
                try
                {
                    double tmpParentMax = channel.ToParentYAxisScale(channel.MaxValue);
                    double tmpParentMin = channel.ToParentYAxisScale(channel.MinValue);
                    if (tmpParentMax > max)
                        max = tmpParentMax;
                    if (tmpParentMin < min)
                        min = tmpParentMin;
                }
                catch (Exception)
                {
                    return;
                } 
            }
            yMin = min;
            yMax = max;
        }

        /// <summary>
        /// Returns the PLC's timestamp of the first stored record, which anchors the X positions in
        /// UploadRecordsOfDeviceValue.
        /// </summary>
        public DateTime UploadFirstRecordTime()
        {
            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0006ReqPacket();
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();
            return dlp.ParseFunc42xxAct0006Resp(responsePacket);
        }

        /// <summary>
        /// Reads one current value per device in a single exchange, with bool, int and float values
        /// in separate lists. Devices are sorted by DeviceIndex and filled from the bool list, then
        /// the int list, then the float list. This matches the Bit, Word/DWord, Real grouping from
        /// CalcDeviceIndex: with 2 bits, 1 word and 1 real, indexes 0 and 1 take the bools, 2 the
        /// int and 3 the float. More values than devices throws ArgumentOutOfRangeException.
        /// </summary>
        public void UploadDeviceValueForAutoMode()
        {
            DataLoggerProtocol dlp = new DataLoggerProtocol();
            byte[] reqPacket = dlp.GenFunc42xxAct0007ReqPacket();
            ScopeComMgr comMgr = GetComMgr();
            comMgr.SendReq(reqPacket);
            byte[] responsePacket = comMgr.GetResp();
            comMgr.Close();

            bool[] bResolveList = null;
            Int32[] wResolveList = null;
            Single[] fResolveList = null;
            dlp.ParseFunc42xxAct0007Resp(responsePacket, 
                ref bResolveList, ref wResolveList, ref fResolveList);

            ScopeChannel parentChannel;
            // Sorting by DeviceIndex, not map order, is what ties each value to its device, so
            // indexes must be current.
            List<ScopeDevice> sortedList = deviceMap.Values.Cast<ScopeDevice>().OrderBy(entry => entry.DeviceInfo.DeviceIndex).ToList();
            int index = 0;
            if (bResolveList != null)
            {
                foreach (bool b in bResolveList)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // index++ runs inside the UI delegate. Because Invoke is synchronous, the
                        // next iteration already sees the incremented value.
                        sortedList[index++].Channel.AddOneDot(b ? 1 : 0);
                    }));
                }
            }

            if (wResolveList != null)
            {
                foreach (Int32 w in wResolveList)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        sortedList[index++].Channel.AddOneDot(w);
                    }));
                }
            }

            if (fResolveList != null)
            {
                foreach (Single r in fResolveList)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        sortedList[index++].Channel.AddOneDot(r);
                    }));
                }
            }
            parentChannel = FindChannel(ScopeChannelMgr.ParentChannelName);
            if (parentChannel != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    parentChannel.AddOneDot(0);
                }));
            }
        }
        #endregion

        #region timer handler
        /// <summary>
        /// One-shot timer, re-enabled only at the end of timer_Tick.
        /// </summary>
        private Timer timer = null;
        public volatile bool StopTimer = false;
        /// <summary>
        /// True while the UI thread is doing work started from a tick. timer_Tick spins on it
        /// before re-arming the timer.
        /// </summary>
        private volatile bool waitingMainThread = false;
        /// <summary>
        /// These timestamps start at construction time, so each throttled action first waits a full
        /// interval after the logger is created.
        /// </summary>
        private DateTime LastExecuteGcTime = DateTime.Now;
        private DateTime LastAutoModeTime = DateTime.Now;
        private DateTime LastCheckRecordTime = DateTime.Now;
        private DateTime LastCheckStopStateTime = DateTime.Now;
        /// <summary>
        /// Refreshed from the UI page on every auto-mode tick.
        /// </summary>
        private LoggerSamplingConfig SamplingConfig = null;
        
        private void timer_Tick(object sender, EventArgs eArg)
        {
            try
            {
                switch (ToDo)
                {
                    case LoggerToDo.LoggerToDo_Offline:
                        break;
                    case LoggerToDo.LoggerToDo_Stop:
                        // While stopped, the state is queried at most once a second. The result is
                        // unused, but a failed query throws and the catch below moves to Offline.
                        if (DateTime.Now.Subtract(LastCheckStopStateTime).TotalSeconds > 1)
                        {
                            GetMachineState();
                            LastCheckStopStateTime = DateTime.Now;
                        }
                        break;
                    case LoggerToDo.LoggerToDo_Online:
                        // Online runs wholly on the UI thread because it shows message boxes and
                        // reads UI handlers. Its failures are handled inside the delegate, so they
                        // set Offline without the stop command that the outer ScopeApException
                        // path sends.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                Online();
                            }
                            catch (ScopeApException ex)
                            {
                                ToDo = LoggerToDo.LoggerToDo_Offline;
                                ShowMessage(ex.MsgInCurrentLanguage);
                            }
                            catch (Exception ex)
                            {
                                ToDo = LoggerToDo.LoggerToDo_Offline;
                                ShowMessage(ex.Message);
                            }
                        }));
                        break;
                    case LoggerToDo.LoggerToDo_SwitchToStop:
                        // Assigning Stop through the property runs the setter's stop command, so
                        // this case needs no PLC call of its own.
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        break;
                    case LoggerToDo.LoggerToDo_SwitchToRecordingMode:
                        CompareConfigAndSwitchTo(LoggerToDo.LoggerToDo_RecordingMode);
                        break;
                    case LoggerToDo.LoggerToDo_SwitchToAutoMode:
                        CompareConfigAndSwitchTo(LoggerToDo.LoggerToDo_AutoMode);
                        break;
                    case LoggerToDo.LoggerToDo_SwitchToUploadRecords:
                        CompareConfigAndSwitchTo(LoggerToDo.LoggerToDo_UploadRecords);
                        break;
                    case LoggerToDo.LoggerToDo_SwitchToWriteToMemoryCard:
                        // Upload mode is entered first so the record count can be read. With zero
                        // records, the ScopeApException reaches the catch, which stops the PLC and
                        // goes Offline.
                        SwitchStateTo(DataLoggerProtocol.LoggerActionOrState.Act_StartToUploadRecords);
                        DataLoggerProtocol.LoggerInfo loggerInfo = GetMachineState();
                        if (loggerInfo.RecordCount <= 0)
                        {
                            throw new ScopeApException(ScopeDLoggerLangMsgKey.Msg_NoRecordedRecords);
                        }
                        SwitchStateTo(DataLoggerProtocol.LoggerActionOrState.ActSt_WriteToMemoryCard);
                        ToDo = LoggerToDo.LoggerToDo_WriteToMemoryCard;
                        break;
                    case LoggerToDo.LoggerToDo_UploadSampleParams:
                        uint[] bitDevices, wordDevices, realDevices;
                        bitDevices = wordDevices = realDevices = null;
                        UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
                        LoggerSamplingConfig config = UploadSampleParam();
                        // The PLC counts as configured when at least one device list is non-empty
                        // and a config was read. An empty bit list, two word addresses and a
                        // config therefore count as success.
                        bool success = ((bitDevices != null && bitDevices.Length != 0) ||
                            (wordDevices != null && wordDevices.Length != 0) ||
                            (realDevices != null && realDevices.Length != 0)) && config != null;
                        if (!success)
                            ShowMessage(App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_PLCNotConfigureSampleParams.ToString()));
                        else
                        {
                            UpdateSampleParamPage(bitDevices, wordDevices, realDevices, config, false);
                            ShowMessage(App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_UploadSampleParamsSuccessfully.ToString()));
                        }
                        // Stop is set whether or not the upload succeeded.
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        break;
                    case LoggerToDo.LoggerToDo_DownloadSampleParams:
                        // A failure rethrown by DownloadAllConfig skips the Stop assignment and
                        // reaches the catch, which goes to Offline.
                        DownloadAllConfig();
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        break;
                    case LoggerToDo.LoggerToDo_RecordingMode:
                        // The status panel is shown on every recording tick, not only when the
                        // state is checked.
                        SetProcessStatusPanelVisibility(true, App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_RecordingData.ToString()));
                        // The state is queried at most once a second. A stop reported by the PLC
                        // leads to a prompt: OK requests a record upload and Cancel sets Stop.
                        if ((DateTime.Now.Subtract(LastCheckRecordTime).TotalSeconds > 1))
                        {
                            LastCheckRecordTime = DateTime.Now;
                            DataLoggerProtocol.LoggerInfo info = GetMachineState();
                            if (info.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_Stop)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxResult mbr = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                                        ScopeDLoggerLangMsgKey.Msg_ConfirmIfUploadRecordsWhenRecordingFinished.ToString()),
                                        App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                                        MessageBoxButton.OKCancel);
                                    if (mbr == MessageBoxResult.OK)
                                    {
                                        ToDo = LoggerToDo.LoggerToDo_SwitchToUploadRecords;
                                        SetProcessStatusPanelVisibility(true, App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_UploadingRecordData.ToString()));
                                    }
                                    else
                                        ToDo = LoggerToDo.LoggerToDo_Stop;
                                }));//Invoke
                            }
                        }
                        break;
                    case LoggerToDo.LoggerToDo_UploadRecords:
                        // Button states are captured before the upload, so the follow-up prompt
                        // reflects whether recording was pressed when the upload began.
                        bool onOff = false, autoMode = false, recordingMode = false;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            GetBtnIsPressedValues(ref onOff, ref autoMode, ref recordingMode);
                            // Channels are cleared first so uploaded records replace, rather than
                            // extend, what is plotted.
                            mgr.ClearAllChannels();
                        }));
                        UploadRecordsOfDeviceValue();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateMeasurementValues();
                            // When recording was pressed, OK returns straight to recording. The
                            // return leaves the delegate before the panel is hidden and before
                            // Stop is set.
                            if (recordingMode)
                            {
                                MessageBoxResult mbr = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                                    ScopeDLoggerLangMsgKey.Msg_ConfirmContinueRecordDataAfterUploadRecords.ToString()),
                                    App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                                    MessageBoxButton.OKCancel);
                                if (mbr == MessageBoxResult.OK)
                                {
                                    ToDo = LoggerToDo.LoggerToDo_SwitchToRecordingMode;
                                    return;
                                }
                            }
                            SetProcessStatusPanelVisibility(false);
                            UpdateCBUsingYAxis();
                            ToDo = LoggerToDo.LoggerToDo_Stop;
                        }));
                        break;
                    case LoggerToDo.LoggerToDo_AutoMode:
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SamplingConfig = GetSamplingConfig();
                        }));
                        // The PLC is polled once per sampling period (ms). The period is
                        // re-read from the UI on every tick, so edits take effect at once.
                        if (DateTime.Now.Subtract(LastAutoModeTime).TotalMilliseconds > SamplingConfig.SamplingPeriod)
                        {
                            // The timestamp is taken before the exchange, so the poll interval is
                            // measured from start to start.
                            LastAutoModeTime = DateTime.Now;
                            UploadDeviceValueForAutoMode();
                            // BeginInvoke queues the measurement refresh without waiting, so a
                            // slow UI update does not delay the next poll.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UpdateMeasurementValues();
                            }));
                        }
                        break;
                    case LoggerToDo.LoggerToDo_WriteToMemoryCard:
                        // Queried on every tick with no throttle. Once the PLC reports stop, the
                        // card write is treated as finished.
                        DataLoggerProtocol.LoggerInfo cardInfo = GetMachineState();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (cardInfo.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_Stop)
                            {
                                bool onOffline = false;
                                bool isRecordingMode = false;
                                bool isAutoMode = false;
                                GetBtnIsPressedValues(ref onOffline, ref isAutoMode, ref isRecordingMode);
                                if (isRecordingMode)
                                {
                                    MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                                        ScopeDLoggerLangMsgKey.Msg_ConfirmContinueRecordDataAfterWriteDeviceDataToMemoryCard.ToString()),
                                        App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                                        MessageBoxButton.OKCancel);
                                    if (result == MessageBoxResult.OK)
                                    {
                                        ToDo = LoggerToDo.LoggerToDo_SwitchToRecordingMode;
                                        return;
                                    }
                                }
                                ToDo = LoggerToDo.LoggerToDo_Stop;
                                ShowMessage(App.CulturesHelper.GetString(
                                    ScopeDLoggerLangMsgKey.Msg_WriteDeviceDataToMemoryCardSuccessfully.ToString()));
                                SetProcessStatusPanelVisibility(false);
                            }
                            
                        }));
                        break;
                }
            }
            catch (ScopeApException sae)
            {
                // Setting Stop before Offline makes the setter send the stop command and re-run
                // the mode UI; the Offline assignment then runs the offline UI handler.
                ToDo = LoggerToDo.LoggerToDo_Stop;
                ToDo = LoggerToDo.LoggerToDo_Offline;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    waitingMainThread = true;
                    SetProcessStatusPanelVisibility(false);
                    ShowMessage(sae.MsgInCurrentLanguage);
                    waitingMainThread = false;
                }));
            }
            catch (Exception e)
            {
                ToDo = LoggerToDo.LoggerToDo_Offline;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    waitingMainThread = true;
                    SetProcessStatusPanelVisibility(false);
                    ShowMessage(e.Message);
                    waitingMainThread = false;
                }));
            }
            // Forced collection at most once every 10 s, measured between ticks.
            if (System.DateTime.Now.Subtract(LastExecuteGcTime).TotalSeconds > 10)
            {
                GC.Collect();
                LastExecuteGcTime = System.DateTime.Now;
            }
            // Spins on the pool thread until the UI thread clears the flag; only then is the next
            // tick armed.
            while (waitingMainThread){ }
            timer.Enabled = true;
        }
        
        /// <summary>
        /// Registers the communication server port, then reads the PLC's device lists, sampling
        /// config and state. If the PLC is stopped, an unconfigured PLC can be loaded from the UI
        /// page on OK, and the state becomes Stop. A running PLC without a configuration only
        /// produces a notice and Stop. A running, configured PLC can overwrite a differing UI page,
        /// and the UI is then aligned with the PLC's recording or auto mode.
        /// </summary>
        private void Online()
        {
            Exception ex = null;
            try
            {
                // A failure to create the port is caught here, so the PLC queries below still run.
                ScopeComMgr.ComMgrServerPort = new ComMgrServerPort(Application.Current.MainWindow).ComMgrPort;
            }
            catch (Exception e)
            {
                ex = e;
            }
            uint[] bitDevices, wordDevices, realDevices;
            bitDevices = wordDevices = realDevices = null;
            UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
            LoggerSamplingConfig config = UploadSampleParam();
            bool success = ((bitDevices != null && bitDevices.Length != 0) ||
                (wordDevices != null && wordDevices.Length != 0) ||
                (realDevices != null && realDevices.Length != 0)) && config != null;
            DataLoggerProtocol.LoggerInfo loggerInfo = GetMachineState();
            if (loggerInfo.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_Stop)
            {
                if (!success)
                {
                    MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                        ScopeDLoggerLangMsgKey.Msg_ConfirmDownloadConfigForPLCNotConfigured.ToString()),
                        App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                        MessageBoxButton.OKCancel);
                    // A download failure leaves Online as a ScopeApException, and the Online case
                    // in timer_Tick handles it.
                    if (result == MessageBoxResult.OK)
                    {
                        DownloadAllConfig();
                    }
                    else
                    {
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        return;
                    }
                }
                ToDo = LoggerToDo.LoggerToDo_Stop;
            }
            else
            {
                if (!success)
                {
                    MessageBox.Show("Abnormal PLC state, the state will be changed to stop.");
                    ToDo = LoggerToDo.LoggerToDo_Stop;
                }
                else
                {
                    uint[] bitDeviceArr, wordDeviceArr, realDeviceArr;
                    bitDeviceArr = wordDeviceArr = realDeviceArr = null;
                    LoggerSamplingConfig outConfig = null;
                    try
                    {
                        // If the UI handlers throw, the arrays stay null and compare as empty. A
                        // null UI config is not compared at all.
                        GetDeviceAddr(ref bitDeviceArr, ref wordDeviceArr, ref realDeviceArr);
                        outConfig = GetSamplingConfig();
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    SampleParams sampleParams = new SampleParams(bitDevices, wordDevices, realDevices, config);
                    if (sampleParams.CompareTo(new SampleParams(bitDeviceArr, wordDeviceArr, realDeviceArr, outConfig)) != 0)
                    {
                        MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                            ScopeDLoggerLangMsgKey.Msg_ConfirmUploadPLCConfigForDifferentConfigs.ToString()),
                            App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                            MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            UpdateSampleParamPage(bitDevices, wordDevices, realDevices, config, false);
                        }
                        else
                        {
                            ToDo = LoggerToDo.LoggerToDo_Stop;
                            return;
                        }
                    }
                    bool onOffline = false, autoMode = false, recordingMode = false;
                    GetBtnIsPressedValues(ref onOffline, ref autoMode, ref recordingMode);
                    if (loggerInfo.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_RecordingMode)
                    {
                        if (!recordingMode)
                            RecordingModeUIBehavior();
                        else
                            ToDo = LoggerToDo.LoggerToDo_RecordingMode;
                    }
                    else if (loggerInfo.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_AutoMode)
                    {
                        if (!autoMode)
                            AutoModeUIBehavior();
                        else
                            ToDo = LoggerToDo.LoggerToDo_AutoMode;
                    }
                    else
                    {
                        // This message is not localized; the Online handler in timer_Tick shows it
                        // and sets Offline.
                        throw new Exception("cannot recognize logger state...");
                    }
                    mgr.Plotter.FitToView();
                }
            }
        }

        /// <summary>
        /// Runs wholly on the UI thread and repeats Online's checks before entering a mode. An
        /// unconfigured PLC may be loaded from the UI page and then re-read. A differing
        /// configuration may be copied from the PLC into the page. The PLC is told to switch mode
        /// only if it reports stop. Cancel on either prompt sets Stop and hides the status panel.
        /// </summary>
        private void CompareConfigAndSwitchTo(LoggerToDo toToDo)
        {
            // Each path that finishes the delegate normally clears the flag. On the
            // download-failure paths it stays set until the catch in timer_Tick sets and clears it
            // again.
            waitingMainThread = true;
            string exceptionMsg = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                uint[] bitDevices, wordDevices, realDevices;
                bitDevices = wordDevices = realDevices = null;
                UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
                LoggerSamplingConfig config = UploadSampleParam();
                bool success = ((bitDevices != null && bitDevices.Length != 0) ||
                    (wordDevices != null && wordDevices.Length != 0) ||
                    (realDevices != null && realDevices.Length != 0)) && config != null;
                if (!success)
                {
                    MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                        ScopeDLoggerLangMsgKey.Msg_ConfirmDownloadConfigForPLCNotConfigured.ToString()),
                        App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                        MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        try
                        {
                            DownloadAllConfig();
                            // Compare below with what the PLC holds now, not with the empty lists
                            // read before the download.
                            UploadDeviceAddr(ref bitDevices, ref wordDevices, ref realDevices);
                            config = UploadSampleParam();
                        }
                        catch (ScopeApException sae)
                        {
                            exceptionMsg = sae.MsgInCurrentLanguage;
                            return;
                        }
                        catch (Exception e)
                        {
                            exceptionMsg = e.Message;
                            return;
                        }
                    }
                    else
                    {
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        waitingMainThread = false;
                        SetProcessStatusPanelVisibility(false);
                        return;
                    }
                }
                uint[] bitDeviceArr, wordDeviceArr, realDeviceArr;
                bitDeviceArr = wordDeviceArr = realDeviceArr = null;
                LoggerSamplingConfig outConfig = null;
                try
                {
                    GetDeviceAddr(ref bitDeviceArr, ref wordDeviceArr, ref realDeviceArr);
                    outConfig = GetSamplingConfig();
                }
                catch (Exception)
                {
                }

                SampleParams sampleParams = new SampleParams(bitDevices, wordDevices, realDevices, config);
                if (sampleParams.CompareTo(new SampleParams(bitDeviceArr, wordDeviceArr, realDeviceArr, outConfig)) != 0)
                {
                    MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, App.CulturesHelper.GetString(
                        ScopeDLoggerLangMsgKey.Msg_ConfirmUploadPLCConfigForDifferentConfigs.ToString()),
                        App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_Confirmation.ToString()),
                        MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // Only an auto-mode target passes true for disableProportionAndShift;
                        // other targets leave the flag false.
                        bool disableProportionAndShift = (toToDo == LoggerToDo.LoggerToDo_AutoMode);
                        UpdateSampleParamPage(bitDevices, wordDevices, realDevices, config, disableProportionAndShift);
                    }
                    else
                    {
                        ToDo = LoggerToDo.LoggerToDo_Stop;
                        waitingMainThread = false;
                        SetProcessStatusPanelVisibility(false);
                        return;
                    }
                }
                // Starts as auto mode and becomes recording mode for a recording target.
                DataLoggerProtocol.LoggerActionOrState toState = DataLoggerProtocol.LoggerActionOrState.ActSt_AutoMode;
                //check actual running mode
                if (toToDo == LoggerToDo.LoggerToDo_AutoMode)
                    toState = DataLoggerProtocol.LoggerActionOrState.ActSt_AutoMode;
                else if (toToDo == LoggerToDo.LoggerToDo_RecordingMode)
                    toState = DataLoggerProtocol.LoggerActionOrState.ActSt_RecordingMode;
                DataLoggerProtocol.LoggerInfo loggerInfo = GetMachineState();
                if (loggerInfo.LoggerState == DataLoggerProtocol.LoggerActionOrState.ActSt_Stop)
                    SwitchStateTo(toState);
                ToDo = toToDo;
                mgr.Plotter.FitToView();
                waitingMainThread = false;
            }));
            if (exceptionMsg != null)
                throw new ScopeApException(exceptionMsg);
        }
        #endregion

        #region others
        /// <summary>
        /// Looks a channel up by name in the manager; the parent channel is found through
        /// ScopeChannelMgr.ParentChannelName.
        /// </summary>
        public ScopeChannel FindChannel(string channelName)
        {
            return mgr.FindChannel(channelName);
        }

        /// <summary>
        /// Reads two files that share one base path: filePath + ".ini" for language, driver and
        /// target settings, and filePath + ".ptg" as CSV rows for the device table. A new
        /// configFromISP replaces the old one before reading, so a failure partway leaves a partly
        /// filled config in IspConfig. Any error is reported as one localized ScopeApException.
        /// </summary>
        public void SetComMgrConfigAndDeviceTable(string filePath)
        {
            try
            {
                string iniFilePath = filePath + ".ini";
                string ptgFilePath = filePath + ".ptg";
                //set com mgr config
                configFromISP = new ConfigFromISP();
                RWIniFile rwIniFile = new RWIniFile();
                configFromISP.IspLanguage = rwIniFile.ReadValue("PRJ_DATA", "LANG", iniFilePath).Trim();
                configFromISP.DriverID = rwIniFile.ReadValue("COM_MAN", "DRIVER_ID", iniFilePath).Trim();
                configFromISP.DriverName = rwIniFile.ReadValue("COM_MAN", "DRIVER_NAME", iniFilePath).Trim();
                configFromISP.PLC_IP = rwIniFile.ReadValue("COM_MAN", "TARGET_IP", iniFilePath).Trim();

                //read ptg data, set device table
                RWCsvFile csvFile = new RWCsvFile();
                List<string[]> ptgDatas = csvFile.ReadValues(ptgFilePath);
                // A null row list ends loading quietly and keeps the ini settings already read.
                if (ptgDatas == null)
                    return;
                bool addedFlag;
                Exception exception;
                // Zero-based columns 3 and 2 are checked inside the inner try. A row with an
                // unrecognized type, a blank address or fewer than four columns is therefore
                // skipped. Columns 1 and 5 are read outside it, so a row of four or five columns
                // throws and the outer catch fails the whole load.
                foreach (string[] ptg in ptgDatas)
                {
                    addedFlag = true;
                    try
                    {
                        // The return value is discarded; the call only checks that the type name
                        // is known.
                        ChkSrcDataType(ptg[3]);
                        if (ptg[2].Trim().Length == 0)
                            throw new Exception("Addr was not allocated.");
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        addedFlag = false;
                    }
                    if (addedFlag)
                    {
                        bool autoAllocRegister = IsAutoAllocRegister(ptg[2]);
                        configFromISP.DeviceTable.Add(new DeviceTableData(ptg[1], ptg[2], ptg[3], ptg[5], autoAllocRegister));
                    }
                }
            }
            catch (Exception)
            {
                throw new ScopeApException(ScopeDLoggerLangMsgKey.Msg_ReadConfigFileFailed);
            }
        }

        /// <summary>
        /// True for names beginning with W or U in either case, such as w10 or U3. False for null
        /// or any other start, such as D100.
        /// </summary>
        private bool IsAutoAllocRegister(string registerName)
        {
            if (registerName != null)
                return registerName.StartsWith("W", StringComparison.OrdinalIgnoreCase) ||
                    registerName.StartsWith("U", StringComparison.OrdinalIgnoreCase);
            else
                return false;
        }

        /// <summary>
        /// Maps type names case-insensitively: BOOL to Bit; WORD, INT, COUNTER and TIMER to Word;
        /// DWORD, DINT and HCOUNTER to DWord; REAL to Real. Any other name throws, and a null name
        /// throws NullReferenceException from the instance Equals call.
        /// </summary>
        public DeviceInfo.DeviceDataType ChkSrcDataType(string dataType)
        {
            if (dataType.Equals("BOOL", StringComparison.OrdinalIgnoreCase))
                return DeviceInfo.DeviceDataType.Type_Bit;
            else if (dataType.Equals("WORD", StringComparison.OrdinalIgnoreCase) ||
                    dataType.Equals("INT", StringComparison.OrdinalIgnoreCase) ||
                    dataType.Equals("COUNTER", StringComparison.OrdinalIgnoreCase) ||
                    dataType.Equals("TIMER", StringComparison.OrdinalIgnoreCase))
                return DeviceInfo.DeviceDataType.Type_Word;
            else if (dataType.Equals("DWORD", StringComparison.OrdinalIgnoreCase) ||
                    dataType.Equals("DINT", StringComparison.OrdinalIgnoreCase) ||
                    dataType.Equals("HCOUNTER", StringComparison.OrdinalIgnoreCase))
                return DeviceInfo.DeviceDataType.Type_DWord;
            else if (dataType.Equals("REAL", StringComparison.OrdinalIgnoreCase))
                return DeviceInfo.DeviceDataType.Type_Real;
            else
                throw new Exception("Not Recognized DataType");
        }
        #endregion

        /// <summary>
        /// Groups three device-address lists with a sampling config, so a PLC configuration and the
        /// UI page can be checked for equality in one call.
        /// </summary>
        private class SampleParams
        {
            public uint[] bitDevice = null;
            public uint[] wordDevice = null;
            public uint[] realDevice = null;
            public LoggerSamplingConfig config = null;
            public SampleParams(uint[] bitDevice, uint[] wordDevice, uint[] realDevice, LoggerSamplingConfig config)
            {
                this.bitDevice = bitDevice;
                this.wordDevice = wordDevice;
                this.realDevice = realDevice;
                this.config = config;
            }
            /// <summary>
            /// Returns only 0 (equal) or -1 (different), never an ordering. Nulls in either object
            /// are replaced in place by empty arrays, so both objects change. Lists must match in
            /// length and element by element in order, so {1, 2} against {2, 1} gives -1. Configs
            /// are compared only when both are non-null, so a missing config on either side never
            /// produces a difference.
            /// </summary>
            public int CompareTo(SampleParams sampleParams)
            {
                if (bitDevice == null)
                    bitDevice = new uint[] { };
                if (wordDevice == null)
                    wordDevice = new uint[] { };
                if (realDevice == null)
                    realDevice = new uint[] { };
                if (sampleParams.bitDevice == null)
                    sampleParams.bitDevice = new uint[] { };
                if (sampleParams.wordDevice == null)
                    sampleParams.wordDevice = new uint[] { };
                if (sampleParams.realDevice == null)
                    sampleParams.realDevice = new uint[] { };
                if (bitDevice.Length != sampleParams.bitDevice.Length || wordDevice.Length != sampleParams.wordDevice.Length ||
                    realDevice.Length != sampleParams.realDevice.Length || (config != null && sampleParams.config != null 
                    && config.CompareTo(sampleParams.config) != 0))
                {
                    return -1;
                }
                else
                {
                    uint[][] params1 = new uint[3][] { this.bitDevice, this.wordDevice, this.realDevice };
                    uint[][] params2 = new uint[3][] { sampleParams.bitDevice, sampleParams.wordDevice, sampleParams.realDevice };
                    for (int j = 0; j < params1.Length; j++)
                    {
                        uint[] arr1 = params1[j];
                        uint[] arr2 = params2[j];
                        // The length check above guarantees arr2 is as long as arr1, so arr2[i]
                        // stays in range.
                        for (int i = 0; i < arr1.Length; i++)
                            if (arr1[i] != arr2[i])
                                return -1;
                    }
                    return 0;
                }
            }
        }
    }
}
