using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using OscilloscopeBase.CustomizedException;
using OscilloscopeBase.DialogWindow;
using OscilloscopeBase.General;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.Mvvm;
using OscilloscopeBase.Utilities;
using Prj_DataLogger.Model;

namespace Prj_DataLogger
{
    /// <summary>
    /// The main window's logic and the only ILoggerUIHandle: the toolbar and the two pages drive
    /// DataLogger, and DataLogger reads the pages and reports back through the interface members.
    /// The three pressed states (online, recording, real-time monitor) live here; the *UIBehavior
    /// members toggle them, which is how DataLogger presses or releases a button.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, ILoggerUIHandle
    {
        /////****** Private Varibales ******/////
        private Window owner = null;
        private ChartPlotter plotter = null;
        private DataLogger dataLogger = null;
        private ScopeDisplayItemsColor colorItems = new ScopeDisplayItemsColor { Background = Colors.White };
        private bool isOnline = false;
        private bool isRecording = false;
        private bool isAutoMode = false;
        private bool enableProportionAndShift = true;
        private string statusMessage = "";
        private bool processStatusPanelIsVisible = false;
        private string processStatusMessage = "";
        /// <summary>
        /// Line colours handed out to the sample sources in turn.
        /// </summary>
        private static readonly Color[] lineColors = new Color[] { Colors.Red, Colors.Blue, Colors.Green,
            Colors.Orange, Colors.Magenta, Colors.Brown, Colors.DarkCyan, Colors.Purple };

        /////****** Public Varibales ******/////
        public SampleParamPageData SampleParamPage { get; } = new SampleParamPageData();
        public MeasurementPageData MeasurementPage { get; } = new MeasurementPageData();

        public bool IsOnline
        {
            get { return isOnline; }
            private set { isOnline = value; OnButtonStatesChanged(); }
        }
        public bool IsRecording
        {
            get { return isRecording; }
            private set { isRecording = value; OnButtonStatesChanged(); }
        }
        public bool IsAutoMode
        {
            get { return isAutoMode; }
            private set { isAutoMode = value; OnButtonStatesChanged(); }
        }
        /// <summary>
        /// Config uploads and downloads run only from the Stop state, that is online with neither
        /// mode pressed. The record jobs (upload, memory card) also run while recording: DataLogger
        /// then asks whether to go on recording.
        /// </summary>
        public bool CanRunJob { get { return IsOnline && !IsRecording && !IsAutoMode; } }
        public bool CanRunRecordsJob { get { return IsOnline && !IsAutoMode; } }
        public bool CanRecord { get { return IsOnline && !IsAutoMode; } }
        public bool CanMonitor { get { return IsOnline && !IsRecording; } }
        public bool CanEditSampleParams { get { return !IsRecording && !IsAutoMode; } }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; OnPropertyChanged(() => StatusMessage); }
        }
        public bool ProcessStatusPanelIsVisible
        {
            get { return processStatusPanelIsVisible; }
            set { processStatusPanelIsVisible = value; OnPropertyChanged(() => ProcessStatusPanelIsVisible); }
        }
        public string ProcessStatusMessage
        {
            get { return processStatusMessage; }
            set { processStatusMessage = value; OnPropertyChanged(() => ProcessStatusMessage); }
        }

        public ICommand ClickConnect { get { return new DelegateCommand(ConnectProcess, CanExecute); } }
        public ICommand ClickRecord { get { return new DelegateCommand(RecordProcess, CanExecute); } }
        public ICommand ClickRealTimeMonitor { get { return new DelegateCommand(RealTimeMonitorProcess, CanExecute); } }
        public ICommand ClickUploadRecords { get { return new DelegateCommand(UploadRecordsProcess, CanExecute); } }
        public ICommand ClickWriteToMemoryCard { get { return new DelegateCommand(WriteToMemoryCardProcess, CanExecute); } }
        public ICommand ClickUploadConfig { get { return new DelegateCommand(o => dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_UploadSampleParams, CanExecute); } }
        public ICommand ClickDownloadConfig { get { return new DelegateCommand(o => dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_DownloadSampleParams, CanExecute); } }
        public ICommand ClickSeparateCurves { get { return new DelegateCommand(o => { dataLogger.AutoSeparateChannels(); dataLogger.RedrawChart(); }, CanExecute); } }
        public ICommand ClickMergeCurves { get { return new DelegateCommand(o => { dataLogger.AutoMergeChannels(); dataLogger.RedrawChart(); }, CanExecute); } }
        public ICommand ClickDisplayConfig { get { return new DelegateCommand(DisplayConfigProcess, CanExecute); } }
        public ICommand ClickFitView { get { return new DelegateCommand(o => FitToScopeView(this), CanExecute); } }
        public ICommand ClickAddSampleSrc { get { return new DelegateCommand(AddSampleSrcProcess, CanExecute); } }
        public ICommand ClickModifySampleSrc { get { return new DelegateCommand(ModifySampleSrcProcess, CanExecute); } }
        public ICommand ClickDeleteSampleSrc { get { return new DelegateCommand(DeleteSampleSrcProcess, CanExecute); } }

        /////****** Public Functions ******/////
        public MainWindowViewModel()
        {
        }

        /// <summary>
        /// Called once by MainWindow. The first command-line argument, if any, is the project path
        /// without extension (path.ini + path.ptg) written by the host programming suite.
        /// </summary>
        public void Init(Window owner, ChartPlotter plotter)
        {
            this.owner = owner;
            this.plotter = plotter;
            // The plot shows the background the display dialog opens with.
            plotter.Background = new SolidColorBrush(colorItems.Background);
            dataLogger = new DataLogger(plotter);
            dataLogger.SetUIHandler(this);
            dataLogger.SetDisplayViewport(SetViewport);
            MeasurementPage.PropertyChanged += MeasurementPage_PropertyChanged;

            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                try
                {
                    dataLogger.SetComMgrConfigAndDeviceTable(args[1]);
                }
                catch (ScopeApException ex)
                {
                    ShowMessage(ex.MsgInCurrentLanguage);
                }
            }
        }

        #region ILoggerUIHandle
        /// <summary>
        /// Fits X and Y to every drawn point.
        /// </summary>
        public bool FitToScopeView(object sender)
        {
            double yMin = 0, yMax = 0;
            dataLogger.GetFitYAxisMinMax(ref yMin, ref yMax);
            // An empty device map gives yMin > yMax: nothing to fit.
            if (yMin > yMax)
                return false;
            // The drawn points carry the shift of Separate, Merge and Shift, and FitToView fits to them.
            plotter.FitToView();
            Rect visible = plotter.Viewport.Visible;
            // A flat line still needs a visible height.
            if (visible.Height == 0)
                SetViewport(visible.Y - 1, visible.Y + 1);
            return true;
        }

        public void SetViewport(double yMin, double yMax)
        {
            OnUIThread(() =>
            {
                Rect visible = plotter.Viewport.Visible;
                plotter.Viewport.Visible = new Rect(visible.X, yMin, visible.Width, yMax - yMin);
            });
        }

        public void ShowMessage(string msg)
        {
            StatusMessage = msg;
        }

        /// <summary>
        /// Replaces the sample sources and parameters with the ones read from the PLC. Device names
        /// come from the addresses; symbol and data type from the project's device table where the
        /// device is listed there.
        /// </summary>
        public void UpdateSampleParamPage(uint[] bitDevices, uint[] wordDevices, uint[] realDevices,
            LoggerSamplingConfig config, bool disableProportionAndShift = false)
        {
            OnUIThread(() =>
            {
                DeviceAddressConverter converter = new DeviceAddressConverter();
                SampleParamPage.DgSampleSrc.Clear();
                AddUploadedSampleSrc(bitDevices, converter.AddressToBitDevice, IspSoftDataTypes.BOOL);
                AddUploadedSampleSrc(wordDevices, converter.AddressToWordDevice, IspSoftDataTypes.WORD);
                AddUploadedSampleSrc(realDevices, converter.AddressToWordDevice, IspSoftDataTypes.REAL);
                if (config != null)
                {
                    SampleParamPage.TxtSamplePoints = config.SamplingDotCount.ToString();
                    SampleParamPage.TxtSamplePeriod = config.SamplingPeriod.ToString();
                    bool keepOn = config.RingBufferConfig == LoggerSamplingConfig.UseRingBuffer.KeepOnSamplingEvenIfMemoryCardFull;
                    SampleParamPage.RbActStopRecordWhenFull = !keepOn;
                    SampleParamPage.RbActContRecordWhenFull = keepOn;
                }
                enableProportionAndShift = !disableProportionAndShift;
                RebuildDevices();
            });
        }

        /// <summary>
        /// Device numbers in the order of the download: bit, word (WORD then DWORD) and real devices,
        /// each in DeviceMap order, which CalcDeviceIndex has numbered the same way.
        /// </summary>
        public void GetDeviceAddr(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices)
        {
            List<uint> bits = new List<uint>(), words = new List<uint>(), reals = new List<uint>();
            foreach (DictionaryEntry entry in dataLogger.DeviceMap)
            {
                DeviceInfo info = ((ScopeDevice)entry.Value).DeviceInfo;
                if (info.DataType == DeviceInfo.DeviceDataType.Type_Bit)
                    bits.Add(info.DeviceAddr);
                else if (info.DataType == DeviceInfo.DeviceDataType.Type_Real)
                    reals.Add(info.DeviceAddr);
                else
                    words.Add(info.DeviceAddr);
            }
            bitDevices = bits.ToArray();
            wordDevices = words.ToArray();
            realDevices = reals.ToArray();
        }

        /// <summary>
        /// Throws FormatException or OverflowException when points or period are not numbers of
        /// 0-65535; DataLogger reports that as the job's error.
        /// </summary>
        public LoggerSamplingConfig GetSamplingConfig()
        {
            LoggerSamplingConfig config = new LoggerSamplingConfig();
            config.SamplingDotCount = UInt16.Parse(SampleParamPage.TxtSamplePoints);
            config.SamplingPeriod = UInt16.Parse(SampleParamPage.TxtSamplePeriod);
            config.RingBufferConfig = SampleParamPage.RbActContRecordWhenFull
                ? LoggerSamplingConfig.UseRingBuffer.KeepOnSamplingEvenIfMemoryCardFull
                : LoggerSamplingConfig.UseRingBuffer.StopSamplingWhenMemoryCardFull;
            return config;
        }

        public void GetBtnIsPressedValues(ref bool onOffline, ref bool autoMode, ref bool recordingMode)
        {
            onOffline = IsOnline;
            autoMode = IsAutoMode;
            recordingMode = IsRecording;
        }

        /// <summary>
        /// Max, min and mean of the channel chosen as Y axis on the measurement page.
        /// </summary>
        public void UpdateMeasurementValues()
        {
            OnUIThread(() =>
            {
                ScopeDevice device = dataLogger.DeviceMap[MeasurementPage.YAxisIdInUsing] as ScopeDevice;
                bool hasPoints = device != null && device.Channel.HasPoints;
                MeasurementPage.TxtMax = hasPoints ? device.Channel.MaxValue.ToString() : "---";
                MeasurementPage.TxtMin = hasPoints ? device.Channel.MinValue.ToString() : "---";
                MeasurementPage.TxtMean = hasPoints ? device.Channel.AvgValue.ToString() : "---";
            });
        }

        /// <summary>
        /// The status panel lies over the plot while a job runs. Recording sets it on every timer
        /// tick, so only a change is passed on to the view.
        /// </summary>
        public void SetProcessStatusPanelVisibility(bool isVisible, string msg = "")
        {
            if (ProcessStatusMessage != msg)
                ProcessStatusMessage = msg;
            if (ProcessStatusPanelIsVisible != isVisible)
                ProcessStatusPanelIsVisible = isVisible;
        }

        /// <summary>
        /// One Y-axis choice per device channel; the current choice is kept while its channel exists.
        /// </summary>
        public void UpdateCBUsingYAxis()
        {
            OnUIThread(() =>
            {
                string idInUsing = MeasurementPage.YAxisIdInUsing;
                ObservableCollection<ComboData> items = new ObservableCollection<ComboData>();
                foreach (DictionaryEntry entry in dataLogger.DeviceMap)
                {
                    DeviceInfo info = ((ScopeDevice)entry.Value).DeviceInfo;
                    items.Add(new ComboData { DisplayString = (info.DeviceName + " " + info.SymbolName).Trim(), Value = (string)entry.Key });
                }
                MeasurementPage.YAxisItems = items;
                MeasurementPage.YAxisIdInUsing = items.Any(i => i.Value == idInUsing) ? idInUsing
                    : (items.Count > 0 ? items[0].Value : "");
            });
        }

        public void OnOfflineUIBehavior()
        {
            IsOnline = !IsOnline;
        }

        public void RecordingModeUIBehavior()
        {
            IsRecording = !IsRecording;
            // Recording shows the status panel on every tick; nothing else hides it when the
            // button is released, by the user or by DataLogger (e.g. Cancel on its upload question).
            if (!IsRecording)
                SetProcessStatusPanelVisibility(false);
        }

        public void AutoModeUIBehavior()
        {
            IsAutoMode = !IsAutoMode;
        }
        #endregion

        /////****** Private Functions ******/////
        private bool CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// DataLogger calls some members from its timer thread; the pages' collections may only
        /// change on the UI thread. From the UI thread the action runs at once.
        /// </summary>
        private void OnUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        private void OnButtonStatesChanged()
        {
            OnPropertyChanged(() => IsOnline);
            OnPropertyChanged(() => IsRecording);
            OnPropertyChanged(() => IsAutoMode);
            OnPropertyChanged(() => CanRunJob);
            OnPropertyChanged(() => CanRunRecordsJob);
            OnPropertyChanged(() => CanRecord);
            OnPropertyChanged(() => CanMonitor);
            OnPropertyChanged(() => CanEditSampleParams);
        }

        /// <summary>
        /// The ToDo setter calls OnOfflineUIBehavior, which toggles the pressed state.
        /// </summary>
        private void ConnectProcess(object obj)
        {
            dataLogger.ToDo = IsOnline ? DataLogger.LoggerToDo.LoggerToDo_Offline : DataLogger.LoggerToDo.LoggerToDo_Online;
        }

        private void RecordProcess(object obj)
        {
            RecordingModeUIBehavior();
            if (IsRecording)
                dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToRecordingMode;
            else
                dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToStop;
        }

        private void RealTimeMonitorProcess(object obj)
        {
            AutoModeUIBehavior();
            if (IsAutoMode)
            {
                // Live values are plotted at the current time, so older dots are cleared first.
                dataLogger.ClearAllChannels();
                dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToAutoMode;
            }
            else
                dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToStop;
        }

        /// <summary>
        /// DataLogger hides the panel when the upload ends.
        /// </summary>
        private void UploadRecordsProcess(object obj)
        {
            SetProcessStatusPanelVisibility(true, App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_UploadingRecordData.ToString()));
            dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToUploadRecords;
        }

        /// <summary>
        /// DataLogger hides the panel when the PLC reports the write finished.
        /// </summary>
        private void WriteToMemoryCardProcess(object obj)
        {
            SetProcessStatusPanelVisibility(true, App.CulturesHelper.GetString(ScopeDLoggerLangMsgKey.Msg_WritingDeviceDataToMemoryCard.ToString()));
            dataLogger.ToDo = DataLogger.LoggerToDo.LoggerToDo_SwitchToWriteToMemoryCard;
        }

        /// <summary>
        /// Of the display colours, the logger's plot has only a background to apply.
        /// </summary>
        private void DisplayConfigProcess(object obj)
        {
            ScopeDisplayConfigWnd wnd = new ScopeDisplayConfigWnd(owner, colorItems, items =>
            {
                colorItems = items;
                plotter.Background = new SolidColorBrush(items.Background);
            });
            wnd.ShowDialog();
        }

        private void AddSampleSrcProcess(object obj)
        {
            try
            {
                if (SampleParamPage.DgSampleSrc.Count >= DataLogger.MaxDevice)
                    throw new ScopeApException(string.Format(App.CulturesHelper.GetString(
                        ScopeDLoggerLangMsgKey.Msg_DownloadConf_DeviceCountOutRange.ToString()), DataLogger.MaxDevice));
                ModifySampleSrcWnd wnd = new ModifySampleSrcWnd(owner, GetDeviceTable(), CheckSampleSrc);
                if (wnd.ShowDialog() == true)
                {
                    SampleParamPage.DgSampleSrc.Add(NewSampleSrc(wnd, null));
                    RebuildDevices();
                }
            }
            catch (ScopeApException ex)
            {
                ShowMessage(ex.MsgInCurrentLanguage);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }

        private void ModifySampleSrcProcess(object obj)
        {
            Table_SamplingSource src = SampleParamPage.DgSampleSrcSelectedItem;
            if (src == null)
                return;
            try
            {
                ModifySampleSrcWnd wnd = new ModifySampleSrcWnd(owner, GetDeviceTable(), src, CheckSampleSrc);
                if (wnd.ShowDialog() == true)
                {
                    // A new row, so that the grid shows every column of it, the data type included.
                    SampleParamPage.DgSampleSrc[SampleParamPage.DgSampleSrc.IndexOf(src)] = NewSampleSrc(wnd, src);
                    RebuildDevices();
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }

        private void DeleteSampleSrcProcess(object obj)
        {
            Table_SamplingSource src = SampleParamPage.DgSampleSrcSelectedItem;
            if (src == null)
                return;
            SampleParamPage.DgSampleSrc.Remove(src);
            RebuildDevices();
        }

        /// <summary>
        /// OK action of the sample-source dialog: throwing keeps the dialog open with the message.
        /// </summary>
        private void CheckSampleSrc(string symbolName, string deviceName)
        {
            if (deviceName.Length == 0)
                throw new ScopeApException(ScopeDLoggerLangMsgKey.Msg_SymbolAndDeviceCannotEmpty);
            new DeviceDataTypeChecker().ChkDataType(deviceName);
        }

        /// <summary>
        /// The dialog's data type is kept while its device is the one the type came from (the
        /// modified row's device, or a picked symbol's address); a device typed in by hand takes the
        /// type of its name. The type must be one the logger samples.
        /// </summary>
        private Table_SamplingSource NewSampleSrc(ModifySampleSrcWnd wnd, Table_SamplingSource origin)
        {
            bool typeIsOfDevice = (origin != null && origin.DeviceName == wnd.DeviceName && origin.OriginDataType == wnd.DataType)
                || GetDeviceTable().Any(d => d.Addr.Trim().ToUpper() == wnd.DeviceName && d.DataType == wnd.DataType);
            string dataType = typeIsOfDevice ? wnd.DataType : new DeviceDataTypeChecker().GetDataTypeByDeviceName(wnd.DeviceName);
            dataLogger.ChkSrcDataType(dataType);
            Table_SamplingSource src = new Table_SamplingSource();
            src.SymbolName = wnd.SymbolName;
            src.DeviceName = wnd.DeviceName;
            src.OriginDataType = dataType;
            return src;
        }

        private List<DeviceTableData> GetDeviceTable()
        {
            return dataLogger.IspConfig != null ? dataLogger.IspConfig.DeviceTable : new List<DeviceTableData>();
        }

        private void AddUploadedSampleSrc(uint[] devices, Func<uint, string> toDeviceName, string dataTypeIfUnlisted)
        {
            if (devices == null)
                return;
            foreach (uint addr in devices)
            {
                string deviceName = toDeviceName(addr);
                DeviceTableData listed = GetDeviceTable().FirstOrDefault(
                    d => d.Addr.Trim().Equals(deviceName, StringComparison.OrdinalIgnoreCase));
                Table_SamplingSource src = new Table_SamplingSource();
                src.SymbolName = listed != null ? listed.ID : "";
                src.DeviceName = deviceName;
                src.OriginDataType = listed != null ? listed.DataType : dataTypeIfUnlisted;
                SampleParamPage.DgSampleSrc.Add(src);
            }
        }

        /// <summary>
        /// Gives DataLogger one device and channel per sample source, numbers them as the PLC does,
        /// and rebuilds the measurement rows and Y-axis choices to match.
        /// </summary>
        private void RebuildDevices()
        {
            dataLogger.Reset();
            MeasurementPage.DgMeasurement.Clear();
            int sampleSrcNo = 0;
            foreach (Table_SamplingSource src in SampleParamPage.DgSampleSrc)
            {
                src.SampleSrcNo = sampleSrcNo;
                Color color = lineColors[sampleSrcNo % lineColors.Length];
                dataLogger.AddDataDevice(dataLogger.ChkSrcDataType(src.OriginDataType), sampleSrcNo, src.SymbolName, src.DeviceName, color);

                Table_Measurement row = new Table_Measurement();
                row.SampleSrcNo = sampleSrcNo;
                row.SymbolName = src.SymbolName;
                row.DeviceName = src.DeviceName;
                row.OriginDataType = src.OriginDataType;
                row.Color = color;
                row.Proportion = "1";
                row.Shift = "0";
                row.EnableProportionAndShift = enableProportionAndShift;
                row.PropertyChanged += MeasurementRow_PropertyChanged;
                MeasurementPage.DgMeasurement.Add(row);
                sampleSrcNo++;
            }
            dataLogger.CalcDeviceIndex();
            UpdateCBUsingYAxis();
        }

        /// <summary>
        /// Proportion is the channel's Y division, Shift its offset in divisions; the drawn dots are
        /// replayed to show the change.
        /// </summary>
        private void MeasurementRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Table_Measurement row = (Table_Measurement)sender;
            ScopeChannel channel = dataLogger.FindChannel(dataLogger.GetCompositeSymbolName(row.SampleSrcNo, row.SymbolName));
            double div;
            int shiftDivs;
            if (e.PropertyName == "Proportion" && double.TryParse(row.Proportion, out div))
                channel.SetYDiv(div, 1);
            else if (e.PropertyName == "Shift" && int.TryParse(row.Shift, out shiftDivs))
                channel.SetYShiftDivs(shiftDivs);
            else
                return;
            dataLogger.RedrawChart();
        }

        private void MeasurementPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "YAxisIdInUsing")
                UpdateMeasurementValues();
        }
    }
}
