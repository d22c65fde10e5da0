using System;
using System.Collections.Generic;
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
using Prj_DataTracer.Model;

namespace Prj_DataTracer
{
    /// <summary>
    /// UI logic of the main window: the toolbar and the two pages drive DataTracer, and DataTracer
    /// calls back through ITracerUIHandle, which only this class implements.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, ITracerUIHandle
    {
        /////****** Private Varibales ******/////
        private Window owner = null;
        private ChartPlotter plotter = null;
        private DataTracer tracer = null;
        private ScopeDisplayItemsColor colorItems = new ScopeDisplayItemsColor { Background = Colors.White };
        private static readonly Color[] lineColors = { Colors.Red, Colors.Blue, Colors.Green, Colors.DarkOrange, Colors.Magenta, Colors.Brown, Colors.Teal, Colors.Purple };

        private bool isOnline = false;
        private bool isAutoMode = false;
        private bool isOneShotTrigger = false;
        private bool isContTrigger = false;
        private Visibility triggerLineVisibility = Visibility.Hidden;
        private double triggerLineX = 0;

        /////****** Public Varibales ******/////
        public SampleParamPageData SampleParamPageData { get; } = new SampleParamPageData();
        public MeasurementPageData MeasurementPageData { get; } = new MeasurementPageData();

        /// <summary>
        /// Pressed state of the four mode buttons; only the *UIBehavior methods change them.
        /// </summary>
        public bool IsOnline
        {
            get { return isOnline; }
            private set { isOnline = value; OnPropertyChanged(() => IsOnline); }
        }

        public bool IsAutoMode
        {
            get { return isAutoMode; }
            private set { isAutoMode = value; OnPropertyChanged(() => IsAutoMode); }
        }

        public bool IsOneShotTrigger
        {
            get { return isOneShotTrigger; }
            private set { isOneShotTrigger = value; OnPropertyChanged(() => IsOneShotTrigger); }
        }

        public bool IsContTrigger
        {
            get { return isContTrigger; }
            private set { isContTrigger = value; OnPropertyChanged(() => IsContTrigger); }
        }

        /// <summary>
        /// The trigger-position line drawn over the plot, at TriggerLineX (screen units of the plotter).
        /// </summary>
        public Visibility TriggerLineVisibility
        {
            get { return triggerLineVisibility; }
            private set { triggerLineVisibility = value; OnPropertyChanged(() => TriggerLineVisibility); }
        }

        public double TriggerLineX
        {
            get { return triggerLineX; }
            private set { triggerLineX = value; OnPropertyChanged(() => TriggerLineX); }
        }

        public Brush TriggerLineBrush
        {
            get { return new SolidColorBrush(colorItems.TriggLine); }
        }

        public ICommand ClickConnect { get { return new DelegateCommand(ConnectProcess, CanExecute); } }
        public ICommand ClickOneShotTrigger { get { return new DelegateCommand(o => SwitchMode(IsOneShotTrigger, OneShotTriggerUIBehavior, DataTracer.TracerToDo.TracerToDo_SwitchToTriggerMode), CanExecute); } }
        public ICommand ClickContTrigger { get { return new DelegateCommand(o => SwitchMode(IsContTrigger, ContTriggerUIBehavior, DataTracer.TracerToDo.TracerToDo_SwitchToTriggerMode), CanExecute); } }
        public ICommand ClickRealTimeMonitor { get { return new DelegateCommand(o => SwitchMode(IsAutoMode, AutoModeUIBehavior, DataTracer.TracerToDo.TracerToDo_SwitchToAutoMode), CanExecute); } }
        public ICommand ClickUpload { get { return new DelegateCommand(o => ToDoWhenOnline(DataTracer.TracerToDo.TracerToDo_UploadSampleParams), CanExecute); } }
        public ICommand ClickDownload { get { return new DelegateCommand(o => ToDoWhenOnline(DataTracer.TracerToDo.TracerToDo_DownloadSampleParams), CanExecute); } }
        public ICommand ClickSeparate { get { return new DelegateCommand(o => { tracer.AutoSeparateChannels(); tracer.RedrawChart(); FitToScopeView(o); }, CanExecute); } }
        public ICommand ClickMerge { get { return new DelegateCommand(o => { tracer.AutoMergeChannels(); tracer.RedrawChart(); FitToScopeView(o); }, CanExecute); } }
        public ICommand ClickDisplayConfig { get { return new DelegateCommand(DisplayConfigProcess, CanExecute); } }
        public ICommand ClickFitView { get { return new DelegateCommand(o => FitToScopeView(o), CanExecute); } }
        public ICommand ClickAddSampleSrc { get { return new DelegateCommand(AddSampleSrcProcess, CanExecute); } }
        public ICommand ClickModifySampleSrc { get { return new DelegateCommand(ModifySampleSrcProcess, CanExecute); } }
        public ICommand ClickDeleteSampleSrc { get { return new DelegateCommand(DeleteSampleSrcProcess, CanExecute); } }

        /////****** Public Functions ******/////
        /// <summary>
        /// Creates the tracer on the window's plotter and, when the program was started with a
        /// project path (without extension), reads its .ini/.ptg pair.
        /// </summary>
        public void Init(Window owner, ChartPlotter plotter)
        {
            this.owner = owner;
            this.plotter = plotter;
            // The plot shows the colours the display dialog opens with (the trigger line is bound).
            this.plotter.Background = new SolidColorBrush(this.colorItems.Background);
            this.tracer = new DataTracer(plotter);
            this.tracer.SetUIHandler(this);

            MeasurementPageData.PropertyChanged += (s, e) => { if (e.PropertyName == "YAxisIdInUsing") UpdateMeasurementValues(); };

            String[] args = Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {
                try
                {
                    this.tracer.SetComMgrConfigAndDeviceTable(args[1]);
                }
                catch (ScopeApException apex)
                {
                    ShowMessage(apex.MsgInCurrentLanguage);
                }
            }
        }

        /// <summary>
        /// Fits the view to every drawn point (FitToView), which carries the shift that Separate,
        /// Merge and Shift give each channel.
        /// </summary>
        public bool FitToScopeView(object sender)
        {
            Double yMin = 0, yMax = 0;

            this.tracer.GetFitYAxisMinMax(ref yMin, ref yMax);

            // No channel: nothing to fit.
            if (yMin > yMax)
                return false;

            this.plotter.FitToView();

            Rect visible = this.plotter.Viewport.Visible;

            // A flat trace still gets a visible height.
            if (visible.Height == 0)
                SetViewport(visible.Y - 1, visible.Y + 1);
            else
                PlaceTriggerLine();

            return true;
        }

        public void SetViewport(double yMin, double yMax)
        {
            Rect visible = this.plotter.Viewport.Visible;

            this.plotter.Viewport.Visible = new Rect(visible.X, yMin, visible.Width, yMax - yMin);
            PlaceTriggerLine();
        }

        public void ShowMessage(string msg)
        {
            MessageBox.Show(this.owner, msg);
        }

        /// <summary>
        /// Rebuilds the sample-source table from the controller's device numbers (bit, word and
        /// real lists in that order) and the page's parameters from its config.
        /// </summary>
        public void UpdateSampleParamPage(uint[] bitDevices, uint[] wordDevices, uint[] realDevices, TracerSamplingConfig config)
        {
            DeviceAddressConverter converter = new DeviceAddressConverter();

            this.tracer.Reset();
            SampleParamPageData.DgSampleSrc.Clear();
            MeasurementPageData.DgMeasurement.Clear();
            MeasurementPageData.YAxisItems.Clear();

            foreach (uint addr in bitDevices ?? new uint[0])
                AddPlcSampleSrc(converter.AddressToBitDevice(addr), addr, IspSoftDataTypes.BOOL);
            foreach (uint addr in wordDevices ?? new uint[0])
                AddPlcSampleSrc(converter.AddressToWordDevice(addr), addr, IspSoftDataTypes.WORD);
            foreach (uint addr in realDevices ?? new uint[0])
                AddPlcSampleSrc(converter.AddressToWordDevice(addr), addr, IspSoftDataTypes.REAL);

            this.tracer.CalcDeviceIndex();

            if (config == null)
                return;

            SampleParamPageData page = SampleParamPageData;
            ScopeDevice trigDevice = FindDevice(d => d.DeviceInfo.DeviceIndex == config.RegisterIndex);

            page.IsSysCycleTimeChecked = (config.SamplingPeriod == 0);
            page.IsCustomizedTimeChecked = (config.SamplingPeriod != 0);
            page.TxtCustomizedTime = (config.SamplingPeriod == 0) ? "" : config.SamplingPeriod.ToString();
            page.TriggerPosition = (short)config.TriggerPosition;
            page.TriggerSymbolDevice = (trigDevice != null) ? trigDevice.DeviceInfo.DeviceName : "";

            TracerTriggerCondition condition = config.TriggerCondition;

            page.IsCompCondBoolChecked = (condition.HighByte == DeviceInfo.DeviceDataType.Type_Bit);
            page.IsCompCondValueChecked = (condition.HighByte != DeviceInfo.DeviceDataType.Type_Bit);
            if (condition.HighByte == DeviceInfo.DeviceDataType.Type_Bit)
                page.CbCompCondBoolSelectedIndex = condition.LowByte;
            else
            {
                page.CbCompCondWordCountSelectedValue = condition.HighByte;
                page.CbCompCondValueSelectedIndex = condition.LowByte;
                page.TxtCompCondValueLeft = condition.Word1.ToString();
                page.TxtCompCondValueRight = condition.Word2.ToString();
            }
        }

        /// <summary>
        /// The device numbers of the sample sources, in DeviceIndex order (CalcDeviceIndex): bits,
        /// then words and dwords, then reals, as the controller numbers them.
        /// </summary>
        public void GetDeviceAddr(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices)
        {
            List<ScopeDevice> devices = this.tracer.DeviceMap.Values.Cast<ScopeDevice>().ToList();

            bitDevices = devices.Where(d => d.DeviceInfo.DataType == DeviceInfo.DeviceDataType.Type_Bit).Select(d => d.DeviceInfo.DeviceAddr).ToArray();
            wordDevices = devices.Where(d => d.DeviceInfo.DataType == DeviceInfo.DeviceDataType.Type_Word || d.DeviceInfo.DataType == DeviceInfo.DeviceDataType.Type_DWord).Select(d => d.DeviceInfo.DeviceAddr).ToArray();
            realDevices = devices.Where(d => d.DeviceInfo.DataType == DeviceInfo.DeviceDataType.Type_Real).Select(d => d.DeviceInfo.DeviceAddr).ToArray();
        }

        /// <summary>
        /// The page's sampling period, trigger position and trigger condition. The trigger device
        /// must be a sample source; its DeviceIndex is the trigger register.
        /// </summary>
        public TracerSamplingConfig GetSamplingConfig()
        {
            SampleParamPageData page = SampleParamPageData;
            TracerSamplingConfig config = new TracerSamplingConfig();
            UInt16 period = 0;

            // The system cycle time is sent as period 0.
            if (page.IsCustomizedTimeChecked
                && (!UInt16.TryParse(page.TxtCustomizedTime.Trim(), out period) || period < 1 || period > this.tracer.MaxSamplePeriod))
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_SamplePeriodCannotExceedMax, new String[] { this.tracer.MaxSamplePeriod.ToString() });

            if (page.TriggerPosition < 0)
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_TriggConf_TriggPosOutRange);

            ScopeDevice trigDevice = FindDevice(d => d.DeviceInfo.DeviceName == page.TriggerSymbolDevice);

            if (trigDevice == null)
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_TriggDeviceMustComeFromSampleSource);

            bool trigIsBit = (trigDevice.DeviceInfo.DataType == DeviceInfo.DeviceDataType.Type_Bit);

            config.SamplingPeriod = period;
            config.TriggerPosition = (UInt16)page.TriggerPosition;
            config.RegisterIndex = (UInt16)trigDevice.DeviceInfo.DeviceIndex;
            config.RegisterName = page.TriggerSymbolDevice;

            if (page.IsCompCondBoolChecked)
            {
                if (!trigIsBit)
                    throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_CannotCheckBitCondition);

                config.TriggerCondition.SetBitTypeCondition((TracerTriggerCondition.BitTypeCondition)page.CbCompCondBoolSelectedIndex);
            }
            else
            {
                Double left, right;

                if (trigIsBit)
                    throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_CannotCheckWordCondition);
                if (!Double.TryParse(page.TxtCompCondValueLeft, out left) || !Double.TryParse(page.TxtCompCondValueRight, out right))
                    throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_NotInteger);

                // A real value goes on the wire as a float, so it is kept at float precision to
                // compare equal with the uploaded one.
                if (page.CbCompCondWordCountSelectedValue == DeviceInfo.DeviceDataType.Type_Real)
                {
                    left = (Single)left;
                    right = (Single)right;
                }

                config.TriggerCondition.SetNumericTypeCondition(page.CbCompCondWordCountSelectedValue,
                    (TracerTriggerCondition.NumericCompareOp)page.CbCompCondValueSelectedIndex, left, right);
            }

            return config;
        }

        public void GetBtnIsPressedValues(ref bool onOffline, ref bool autoMode, ref bool oneTrigMode, ref bool contTrigMode)
        {
            onOffline = IsOnline;
            autoMode = IsAutoMode;
            oneTrigMode = IsOneShotTrigger;
            contTrigMode = IsContTrigger;
        }

        public void SetTriggerLine(bool isVisible)
        {
            TriggerLineVisibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            PlaceTriggerLine();
        }

        /// <summary>
        /// Value (last sample), max, min and mean of the channel chosen as Y axis, and the last
        /// value of every sample source in its measurement row.
        /// </summary>
        public void UpdateMeasurementValues()
        {
            ScopeChannel yChannel = this.tracer.FindChannel(MeasurementPageData.YAxisIdInUsing);

            MeasurementPageData.TxtMax = (yChannel != null && yChannel.HasPoints) ? yChannel.MaxValue.ToString() : "---";
            MeasurementPageData.TxtMin = (yChannel != null && yChannel.HasPoints) ? yChannel.MinValue.ToString() : "---";
            MeasurementPageData.TxtMean = (yChannel != null && yChannel.HasPoints) ? yChannel.AvgValue.ToString() : "---";

            foreach (Table_Measurement row in MeasurementPageData.DgMeasurement)
            {
                ScopeChannel channel = this.tracer.FindChannel(this.tracer.GetCompositeSymbolName(row.SampleSrcNo, row.SymbolName));
                List<Point> points = (channel != null) ? channel.GetOriginalPoints() : new List<Point>();

                row.XValue = (points.Count > 0) ? ScopeChannel.ConvertToSelectedDataType(channel.DWordDisplayType, points[points.Count - 1].Y).ToString() : "---";
            }
        }

        public void OnOfflineUIBehavior()
        {
            IsOnline = !IsOnline;
        }

        public void AutoModeUIBehavior()
        {
            IsAutoMode = !IsAutoMode;
        }

        public void OneShotTriggerUIBehavior()
        {
            IsOneShotTrigger = !IsOneShotTrigger;
        }

        public void ContTriggerUIBehavior()
        {
            IsContTrigger = !IsContTrigger;
        }

        /////****** Private Functions ******/////
        private bool CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Offline goes online (the tracer reads the controller on its next tick); anything else
        /// goes offline.
        /// </summary>
        private void ConnectProcess(object obj)
        {
            if (this.tracer.ToDo == DataTracer.TracerToDo.TracerToDo_Offline)
                this.tracer.ToDo = DataTracer.TracerToDo.TracerToDo_Online;
            else
                this.tracer.ToDo = DataTracer.TracerToDo.TracerToDo_Offline;
        }

        /// <summary>
        /// A pressed mode button stops the controller; an unpressed one is pressed and the mode
        /// started, when online and no other mode runs.
        /// </summary>
        private void SwitchMode(bool isPressed, Action uiBehavior, DataTracer.TracerToDo toDo)
        {
            if (isPressed)
                this.tracer.ToDo = DataTracer.TracerToDo.TracerToDo_SwitchToStop;
            else if (!IsOnline)
                ShowMessage(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_IspNeedsConnectToPlcFirst.ToString()));
            else if (!IsAutoMode && !IsOneShotTrigger && !IsContTrigger)
            {
                uiBehavior();
                this.tracer.ToDo = toDo;
            }

            // A toggle button flips itself on click: show again the pressed state the tracer keeps.
            OnPropertyChanged(() => IsAutoMode);
            OnPropertyChanged(() => IsOneShotTrigger);
            OnPropertyChanged(() => IsContTrigger);
        }

        private void ToDoWhenOnline(DataTracer.TracerToDo toDo)
        {
            if (IsOnline)
                this.tracer.ToDo = toDo;
            else
                ShowMessage(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_IspNeedsConnectToPlcFirst.ToString()));
        }

        private void DisplayConfigProcess(object obj)
        {
            ScopeDisplayConfigWnd wnd = new ScopeDisplayConfigWnd(this.owner, this.colorItems, items =>
            {
                this.colorItems = items;
                this.plotter.Background = new SolidColorBrush(items.Background);
                OnPropertyChanged(() => TriggerLineBrush);
            });

            wnd.ShowDialog();
        }

        private List<DeviceTableData> DeviceTable
        {
            get { return (this.tracer.IspConfig != null) ? this.tracer.IspConfig.DeviceTable : new List<DeviceTableData>(); }
        }

        private void AddSampleSrcProcess(object obj)
        {
            if (SampleParamPageData.DgSampleSrc.Count >= DataTracer.MaxDevice)
            {
                ShowMessage(String.Format(App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_MaxMonitorDeviceNum.ToString()), DataTracer.MaxDevice));
                return;
            }

            ModifySampleSrcWnd wnd = new ModifySampleSrcWnd(this.owner, DeviceTable, CheckSampleSrc);

            if (wnd.ShowDialog() == true)
            {
                AddSampleSrc(wnd.SymbolName, wnd.DeviceName, DataTypeOfDialog(wnd, null));
                this.tracer.CalcDeviceIndex();
            }
        }

        private void ModifySampleSrcProcess(object obj)
        {
            Table_SamplingSource row = SampleParamPageData.DgSampleSrcSelectedItem;

            if (row == null)
                return;

            ModifySampleSrcWnd wnd = new ModifySampleSrcWnd(this.owner, DeviceTable, row, CheckSampleSrc);

            if (wnd.ShowDialog() == true)
            {
                int index = SampleParamPageData.DgSampleSrc.IndexOf(row);
                // Removing the row clears the trigger-device combo's selection, which writes back null.
                String trigDevice = SampleParamPageData.TriggerSymbolDevice;

                RemoveSampleSrc(row);
                AddSampleSrc(wnd.SymbolName, wnd.DeviceName, DataTypeOfDialog(wnd, row), row.SampleSrcNo, index);
                SampleParamPageData.TriggerSymbolDevice = trigDevice;
                this.tracer.CalcDeviceIndex();
            }
        }

        private void DeleteSampleSrcProcess(object obj)
        {
            Table_SamplingSource row = SampleParamPageData.DgSampleSrcSelectedItem;

            if (row == null)
                return;

            if (MessageBox.Show(this.owner, App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_ConfirmDeletThisRecord.ToString()),
                    App.CulturesHelper.GetString(ScopeDTracerLangMsgKey.Msg_Confirmation.ToString()), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            RemoveSampleSrc(row);
            this.tracer.CalcDeviceIndex();
        }

        /// <summary>
        /// OK action of the sample-source dialog: a throw keeps the dialog open with the message.
        /// </summary>
        private void CheckSampleSrc(string symbolName, string deviceName)
        {
            if (deviceName.Length == 0)
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_SymbolAndDeviceCannotEmpty);
            if (!new DeviceAddressConverter().IsLegalDeviceName(deviceName))
                throw new ScopeApException(ScopeDTracerLangMsgKey.Msg_CannotRecognizeDeviceName, new String[] { deviceName });
        }

        /// <summary>
        /// The dialog's data type while its device is the one the type came from (the modified row's
        /// device, or a picked symbol's address); a device typed by hand gets none, so AddSampleSrc
        /// takes the type from the device name.
        /// </summary>
        private string DataTypeOfDialog(ModifySampleSrcWnd wnd, Table_SamplingSource row)
        {
            bool typeIsOfDevice = (row != null && row.DeviceName == wnd.DeviceName && row.OriginDataType == wnd.DataType)
                || DeviceTable.Any(d => d.Addr.Trim().ToUpper() == wnd.DeviceName && d.DataType == wnd.DataType);

            return typeIsOfDevice ? wnd.DataType : "";
        }

        /// <summary>
        /// Adds a device read from the controller; its symbol and data type come from the project's
        /// device table when the address is there with a type of the same list (bit, word/dword, real).
        /// </summary>
        private void AddPlcSampleSrc(string deviceName, uint addr, string dataType)
        {
            DeviceAddressConverter converter = new DeviceAddressConverter();
            DeviceInfo.DeviceDataType type = this.tracer.ChkSrcDataType(dataType);
            DeviceTableData symbol = DeviceTable.FirstOrDefault(d => converter.IsLegalDeviceName(d.Addr) && converter.DeviceToAddress(d.Addr) == addr
                && (this.tracer.ChkSrcDataType(d.DataType) == type || (this.tracer.ChkSrcDataType(d.DataType) == DeviceInfo.DeviceDataType.Type_DWord && type == DeviceInfo.DeviceDataType.Type_Word)));

            AddSampleSrc((symbol != null) ? symbol.ID : "", deviceName, (symbol != null) ? symbol.DataType : dataType);
        }

        /// <summary>
        /// One sample source: a table row, a tracer channel, a measurement row and a Y-axis choice.
        /// Without a data type (device typed in), it follows from the device name.
        /// </summary>
        private void AddSampleSrc(string symbolName, string deviceName, string dataType, int sampleSrcNo = 0, int index = -1)
        {
            if (dataType == null || dataType.Trim().Length == 0)
                dataType = new DeviceDataTypeChecker().GetDataTypeByDeviceName(deviceName);
            if (sampleSrcNo == 0)
                sampleSrcNo = SampleParamPageData.DgSampleSrc.Select(r => r.SampleSrcNo).DefaultIfEmpty(0).Max() + 1;

            DeviceInfo.DeviceDataType type = this.tracer.ChkSrcDataType(dataType);
            Color color = lineColors[(sampleSrcNo - 1) % lineColors.Length];
            DeviceTableData symbol = DeviceTable.FirstOrDefault(d => d.ID == symbolName);
            Table_SamplingSource row = new Table_SamplingSource
            {
                SampleSrcNo = sampleSrcNo,
                SymbolName = symbolName,
                DeviceName = deviceName,
                OriginDataType = dataType,
                SelectedSrcCategory = (type == DeviceInfo.DeviceDataType.Type_Bit) ? Table_SamplingSource.SampleSrcCategory.BOOL : Table_SamplingSource.SampleSrcCategory.VALUE,
                DeviceIsAutoAlloc = (symbol != null) && symbol.IsAutoAllocRegister,
                Comment = (symbol != null) ? symbol.Comment : ""
            };

            this.tracer.AddDataDevice(type, sampleSrcNo, symbolName, deviceName, color);

            SampleParamPageData.DgSampleSrc.Insert((index < 0) ? SampleParamPageData.DgSampleSrc.Count : index, row);
            MeasurementPageData.DgMeasurement.Insert((index < 0) ? MeasurementPageData.DgMeasurement.Count : index, new Table_Measurement
            {
                SampleSrcNo = sampleSrcNo,
                SymbolName = symbolName,
                DeviceName = deviceName,
                OriginDataType = dataType,
                Color = color,
                Comment = row.Comment
            });
            MeasurementPageData.YAxisItems.Insert((index < 0) ? MeasurementPageData.YAxisItems.Count : index, new ComboData
            {
                DisplayString = (symbolName.Length != 0) ? symbolName : deviceName,
                Value = this.tracer.GetCompositeSymbolName(sampleSrcNo, symbolName)
            });
        }

        private void RemoveSampleSrc(Table_SamplingSource row)
        {
            int index = SampleParamPageData.DgSampleSrc.IndexOf(row);

            this.tracer.RemoveDataDevice(row.SampleSrcNo);
            SampleParamPageData.DgSampleSrc.RemoveAt(index);
            MeasurementPageData.DgMeasurement.RemoveAt(index);
            MeasurementPageData.YAxisItems.RemoveAt(index);
        }

        private ScopeDevice FindDevice(Func<ScopeDevice, bool> match)
        {
            return this.tracer.DeviceMap.Values.Cast<ScopeDevice>().FirstOrDefault(match);
        }

        /// <summary>
        /// The trigger sample (index TriggerPosition, plotted at X = index + 1) mapped into the
        /// plotter's visible range.
        /// </summary>
        private void PlaceTriggerLine()
        {
            Rect visible = this.plotter.Viewport.Visible;

            TriggerLineX = (SampleParamPageData.TriggerPosition + 1 - visible.Left) / visible.Width * this.plotter.ActualWidth;
        }
    }
}
