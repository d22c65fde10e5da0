/*
 * Holds the bindable state of a sampling-parameter page. It records whether the system cycle time
 * or a custom time is chosen, the custom time text, the trigger position and trigger device text,
 * and whether a bit or a value comparison is chosen, along with combo indices, two bounds and a
 * word-size type. It also records the enabled state of the dependent inputs and a fixed table of
 * sampling sources with its selected row. Every settable property stores its value and then calls
 * the inherited OnPropertyChanged with a lambda naming itself. No flag is tied to any other, so
 * the code that sets them must keep the choices and enabled states consistent.
 */
using OscilloscopeBase.General;
using OscilloscopeBase.Model.DataClass;
using System.Collections.ObjectModel;

namespace Prj_DataTracer.Model
{
    public class SampleParamPageData : NotifyPropertyChangedModel
    {
        /// <summary>
        /// IsSysCycleTimeChecked starts true and IsCustomizedTimeChecked starts false, but setting
        /// one does not clear the other. Both can be true at once if callers set them that way.
        /// </summary>
        private bool isSysCycleTimeChecked = true;
        public bool IsSysCycleTimeChecked
        {
            get { return isSysCycleTimeChecked; }
            set
            {
                isSysCycleTimeChecked = value;
                this.OnPropertyChanged(() => this.IsSysCycleTimeChecked);
            }
        }
        private bool isCustomizedTimeChecked = false;
        public bool IsCustomizedTimeChecked
        {
            get { return isCustomizedTimeChecked; }
            set
            {
                isCustomizedTimeChecked = value;
                this.OnPropertyChanged(() => this.IsCustomizedTimeChecked);
            }
        }

        /// <summary>
        /// Kept as raw text that is neither parsed nor validated here. It starts empty, so whoever
        /// converts it must handle an empty or non-numeric string.
        /// </summary>
        private string txtCustomizedTime = "";
        public string TxtCustomizedTime
        {
            get { return txtCustomizedTime; }
            set
            {
                txtCustomizedTime = value;
                this.OnPropertyChanged(() => this.TxtCustomizedTime);
            }
        }

        /// <summary>
        /// Starts false, as IsCustomizedTimeChecked does, but the two are not linked. Checking the
        /// custom time does not enable this text box by itself.
        /// </summary>
        private bool txtCustomizedTimeIsEnabled = false;
        public bool TxtCustomizedTimeIsEnabled
        {
            get { return txtCustomizedTimeIsEnabled; }
            set
            {
                txtCustomizedTimeIsEnabled = value;
                this.OnPropertyChanged(() => this.TxtCustomizedTimeIsEnabled);
            }
        }

        /// <summary>
        /// A short that starts at 1. TracerSamplingConfig keeps its TriggerPosition as a ushort, so
        /// copying between the two needs an explicit conversion.
        /// </summary>
        private short triggerPosition = 1;
        public short TriggerPosition
        {
            get { return triggerPosition; }
            set
            {
                triggerPosition = value;
                this.OnPropertyChanged(() => this.TriggerPosition);
            }
        }

        private string triggerSymbolDevice = "";
        public string TriggerSymbolDevice
        {
            get { return triggerSymbolDevice; }
            set 
            { 
                triggerSymbolDevice = value;
                this.OnPropertyChanged(() => this.TriggerSymbolDevice);
            }
        }

        private bool rbBoolIsEnabled = true;
        public bool RbBoolIsEnabled
        {
            get { return rbBoolIsEnabled; }
            set 
            { 
                rbBoolIsEnabled = value;
                this.OnPropertyChanged(() => this.RbBoolIsEnabled);
            }
        }

        private bool rbValueIsEnabled = true;
        public bool RbValueIsEnabled
        {
            get { return rbValueIsEnabled; }
            set 
            { 
                rbValueIsEnabled = value;
                this.OnPropertyChanged(() => this.RbValueIsEnabled);
            }
        }

        /// <summary>
        /// IsCompCondBoolChecked starts true and IsCompCondValueChecked starts false. As with the
        /// time choice, the two setters are independent and neither clears the other.
        /// </summary>
        private bool isCompCondBoolChecked = true;
        public bool IsCompCondBoolChecked
        {
            get { return isCompCondBoolChecked; }
            set 
            {
                isCompCondBoolChecked = value;
                this.OnPropertyChanged(() => this.IsCompCondBoolChecked);
            }
        }

        private bool isCompCondValueChecked = false;
        public bool IsCompCondValueChecked
        {
            get { return isCompCondValueChecked; }
            set
            {
                isCompCondValueChecked = value;
                this.OnPropertyChanged(() => this.IsCompCondValueChecked);
            }
        }

        /// <summary>
        /// The bit-comparison combo and all three value-comparison inputs start disabled, although
        /// IsCompCondBoolChecked starts true. Nothing in this class enables them.
        /// </summary>
        private bool boolCompCondIsEnabled = false;
        public bool BoolCompCondIsEnabled
        {
            get { return boolCompCondIsEnabled; }
            set { 
                boolCompCondIsEnabled = value;
                this.OnPropertyChanged(() => this.BoolCompCondIsEnabled);
            }
        }

        private bool txtCompCondValueLeftIsEnabled = false;
        public bool TxtCompCondValueLeftIsEnabled
        {
            get { return txtCompCondValueLeftIsEnabled; }
            set { 
                txtCompCondValueLeftIsEnabled = value;
                this.OnPropertyChanged(() => this.TxtCompCondValueLeftIsEnabled);
            }
        }

        private bool txtCompCondValueRightIsEnabled = false;
        public bool TxtCompCondValueRightIsEnabled
        {
            get { return txtCompCondValueRightIsEnabled; }
            set 
            { 
                txtCompCondValueRightIsEnabled = value;
                this.OnPropertyChanged(() => this.TxtCompCondValueRightIsEnabled);
            }
        }

        private bool cbCompCondValueIsEnabled = false;
        public bool CbCompCondValueIsEnabled
        {
            get { return cbCompCondValueIsEnabled; }
            set 
            { 
                cbCompCondValueIsEnabled = value;
                this.OnPropertyChanged(() => this.CbCompCondValueIsEnabled);
            }
        }

        /// <summary>
        /// Both comparison combo indices start at 0 and are not checked against the number of combo
        /// entries.
        /// </summary>
        private int cbCompCondBoolSelectedIndex = 0;
        public int CbCompCondBoolSelectedIndex
        {
            get { return cbCompCondBoolSelectedIndex; }
            set { 
                cbCompCondBoolSelectedIndex = value;
                this.OnPropertyChanged(() => this.CbCompCondBoolSelectedIndex);
            }
        }

        private int cbCompCondValueSelectedIndex = 0;
        public int CbCompCondValueSelectedIndex
        {
            get { return cbCompCondValueSelectedIndex; }
            set { 
                cbCompCondValueSelectedIndex = value;
                this.OnPropertyChanged(() => this.CbCompCondValueSelectedIndex);
            }
        }

        /// <summary>
        /// Both bounds are text starting at "0". They are stored unparsed here, while
        /// TracerTriggerCondition.SetNumericTypeCondition takes doubles.
        /// </summary>
        private string txtCompCondValueLeft = "0";
        public string TxtCompCondValueLeft
        {
            get { return txtCompCondValueLeft; }
            set 
            { 
                txtCompCondValueLeft = value;
                this.OnPropertyChanged(() => this.TxtCompCondValueLeft);
            }
        }

        private string txtCompCondValueRight = "0";
        public string TxtCompCondValueRight
        {
            get { return txtCompCondValueRight; }
            set { 
                txtCompCondValueRight = value;
                this.OnPropertyChanged(() => this.TxtCompCondValueRight);
            }
        }

        /// <summary>
        /// Starts as Type_Word, a value of the same enum that TracerTriggerCondition keeps in
        /// HighByte.
        /// </summary>
        private DeviceInfo.DeviceDataType cbCompCondWordCountSelectedValue = DeviceInfo.DeviceDataType.Type_Word;
        public DeviceInfo.DeviceDataType CbCompCondWordCountSelectedValue
        {
            get { return cbCompCondWordCountSelectedValue; }
            set { 
                cbCompCondWordCountSelectedValue = value;
                this.OnPropertyChanged(() => this.CbCompCondWordCountSelectedValue);
            }
        }

        /// <summary>
        /// There is no setter, so this collection instance lasts as long as the object and bindings
        /// to it never need rebinding. Rows change through the collection's own methods, which
        /// raise its change events.
        /// </summary>
        private ObservableCollection<Table_SamplingSource> dgSampleSrc = new ObservableCollection<Table_SamplingSource>();
        public ObservableCollection<Table_SamplingSource> DgSampleSrc
        {
            get { return dgSampleSrc; }
        }

        /// <summary>
        /// Starts null, meaning no row is selected. Unlike the measurement page's selected row,
        /// this setter raises a change notification.
        /// </summary>
        private Table_SamplingSource dgSampleSrcSelectedItem = null;
        public Table_SamplingSource DgSampleSrcSelectedItem
        {
            get { return dgSampleSrcSelectedItem; }
            set { 
                dgSampleSrcSelectedItem = value;
                this.OnPropertyChanged(() => this.DgSampleSrcSelectedItem);
            }
        }

    }
}
