/*
 * Holds one row of the measurement table as a bindable model. It records which source and device
 * the row shows, its data types, color and cursor readouts, its proportion and shift settings, its
 * enable flags and a comment. Every setter raises PropertyChanged through the base class except
 * those of SampleSrcNo and OriginDataType, so changes to those two don't refresh bound views.
 * Proportion and Shift are kept as text, while their range and step settings are doubles.
 */
using System.Collections.ObjectModel;

using System.Windows.Media;

using OscilloscopeBase.General;

namespace OscilloscopeBase.Model.DataClass
{
    public class Table_Measurement : NotifyPropertyChangedModel
    {
        
        public Table_Measurement()
        {
            
        }

        /// <summary>
        /// Written without notification, so a binding keeps the value it read when it was attached.
        /// </summary>
        private int sampleSrcNo = 0;
        public int SampleSrcNo
        {
            get { return sampleSrcNo; }
            set { sampleSrcNo = value; }
        }

        /// <summary>
        /// Rows start out visible.
        /// </summary>
        private bool isShown = true;
        public bool IsShown
        {
            get { return isShown; }
            set { isShown = value; OnPropertyChanged(() => IsShown); }
        }

        private string symbolName = "";
        public string SymbolName
        {
            get { return symbolName; }
            set { symbolName = value; OnPropertyChanged(() => SymbolName); }
        }

        private string deviceName = "";
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value;
            OnPropertyChanged(() => DeviceName);
            }
        }

        /// <summary>
        /// Kept apart from DisplayDataType and, like SampleSrcNo, changed without notification.
        /// </summary>
        private string originDataType = "";
        public string OriginDataType
        {
            get { return originDataType; }
            set { originDataType = value; }
        }

        private string displayDataType = "";
        public string DisplayDataType
        {
            get { return displayDataType; }
            set { displayDataType = value; OnPropertyChanged(() => DisplayDataType); }
        }

        /// <summary>
        /// Starts empty. Replacing the whole list raises a notification, while ObservableCollection
        /// itself reports items added to or removed from it.
        /// </summary>
        private ObservableCollection<ComboData> displayDataTypeList = new ObservableCollection<ComboData>();
        public ObservableCollection<ComboData> DisplayDataTypeList
        {
            get { return displayDataTypeList; }
            set
            {
                displayDataTypeList = value; 
                OnPropertyChanged(() => DisplayDataTypeList);
            }
        }

        /// <summary>
        /// Defaults to blue.
        /// </summary>
        private Color color = Colors.Blue;
        public Color Color
        {
            get { return color;}
            set { color = value; OnPropertyChanged(() => Color); }
        }

        private string xValue = "";
        public string XValue
        {
            get { return xValue; }
            set { xValue = value; OnPropertyChanged(() => XValue); }
        }

        private string xcValue = "";
        public string XcValue
        {
            get { return xcValue; }
            set { xcValue = value; OnPropertyChanged(() => XcValue); }
        }

        private string proportion = "";
        public string Proportion
        {
            get { return proportion; }
            set { proportion = value; OnPropertyChanged(() => Proportion); }
        }

        /// <summary>
        /// The defaults give a range of 0 to 10, stepping up by 1 and down by 0.5. Nothing in this
        /// class checks Proportion against these values.
        /// </summary>
        private double proportionMin = 0;
        public double ProportionMin
        {
            get { return proportionMin; }
            set { proportionMin = value; OnPropertyChanged(() => ProportionMin); }
        }


        private double proportionMax = 10;
        public double ProportionMax
        {
            get { return proportionMax; }
            set { proportionMax = value; OnPropertyChanged(() => ProportionMax); }
        }


        private double proportionIncrement = 1;
        public double ProportionIncrement
        {
            get { return proportionIncrement; }
            set { proportionIncrement = value; OnPropertyChanged(() => ProportionIncrement); }
        }


        private double proportionDecrement = 0.5;
        public double ProportionDecrement
        {
            get { return proportionDecrement; }
            set { proportionDecrement = value; OnPropertyChanged(() => ProportionDecrement); }
        }

        private string proportionUnit = "";        
        public string ProportionUnit
        {
            get { return proportionUnit; }
            set { proportionUnit = value; 
            OnPropertyChanged(() => ProportionUnit); 
            }
        }

        private string shift = "";
        public string Shift 
        {
            get { return shift; }
            set { shift = value; OnPropertyChanged(() => Shift); }
        }

        /// <summary>
        /// Both enable flags start as true, while DeviceIsAutoAlloc starts as false.
        /// </summary>
        private bool enableProportionAndShift = true;
        public bool EnableProportionAndShift 
        {
            get { return enableProportionAndShift; }
            set { 
                enableProportionAndShift = value;
                OnPropertyChanged(() => EnableProportionAndShift);                 
            }
        }

        private bool displayDataTypeIsEnabled = true;
        public bool DisplayDataTypeIsEnabled
        {
            get { return displayDataTypeIsEnabled; }
            set {
                displayDataTypeIsEnabled = value;
                OnPropertyChanged(() => DisplayDataTypeIsEnabled);
            }
        }

        private bool deviceIsAutoAlloc = false;
        public bool DeviceIsAutoAlloc
        {
            get { return deviceIsAutoAlloc; }
            set { 
                deviceIsAutoAlloc = value;                 
                OnPropertyChanged(() => DeviceIsAutoAlloc);
            }
        }

        private string comment = "";
        public string Comment
        {
            get { return comment; }
            set { comment = value; OnPropertyChanged(() => Comment); }
        }
    }
}
