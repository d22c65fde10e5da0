/*
 * Holds one row of the sampling-source table as a bindable model. It records the source number,
 * symbol and device names, the chosen category and the list offered for choosing it, the enable
 * flags and a comment. Each instance builds its own category list in the constructor.
 */
using System.Collections.ObjectModel;

using OscilloscopeBase.General;

namespace OscilloscopeBase.Model.DataClass
{
    public class Table_SamplingSource : NotifyPropertyChangedModel
    {
        /// <summary>
        /// The values are set explicitly, and NONE is 99 with no entry in SrcCategoryList.
        /// </summary>
        public enum SampleSrcCategory
        {
            BOOL = 0,
            VALUE = 1,
            NONE = 99
        }

        public Table_SamplingSource()
        {
            // DisplayString and Value are the enum names, so Value can be turned back into a
            // SampleSrcCategory with Enum.Parse. Assigning a new list through SrcCategoryList
            // drops these two entries.
            SrcCategoryList.Add(new ComboData { DisplayString="BOOL", Value = "BOOL" });
            SrcCategoryList.Add(new ComboData { DisplayString="VALUE", Value = "VALUE" });
        }

        /// <summary>
        /// Like OriginDataType, set without notification.
        /// </summary>
        private int sampleSrcNo = 0;
        public int SampleSrcNo
        {
            get { return sampleSrcNo; }
            set { sampleSrcNo = value; }
        }

        private string symbolName = "";
        public string SymbolName
        {
            get { return symbolName; }
            set { symbolName = value; 
            OnPropertyChanged(() => SymbolName); 
            }
        }

        private string deviceName = "";
        public string DeviceName
        {
            get { return deviceName; }
            set { 
                deviceName = value; 
                OnPropertyChanged(()=>DeviceName); 
            }
        }

        private string originDataType = "";
        public string OriginDataType
        {
            get { return originDataType; }
            set { originDataType = value; }
        }

        /// <summary>
        /// Starts disabled, while SelectedSrcCategory starts at BOOL.
        /// </summary>
        private bool srcCategoryIsEnabled = false;
        public bool SrcCategoryIsEnabled
        {
            get { return srcCategoryIsEnabled; }
            set { 
                srcCategoryIsEnabled = value;
                OnPropertyChanged(() => SrcCategoryIsEnabled);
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

        private SampleSrcCategory selectedSrcCategory = SampleSrcCategory.BOOL;
        public SampleSrcCategory SelectedSrcCategory
        {
            get { return selectedSrcCategory; }
            set { selectedSrcCategory = value; OnPropertyChanged(() => SelectedSrcCategory); }
        }

        private ObservableCollection<ComboData> srcCategoryList = new ObservableCollection<ComboData>();
        public ObservableCollection<ComboData> SrcCategoryList
        {
            get { return srcCategoryList; }
            set { srcCategoryList = value; 
            OnPropertyChanged(() => SrcCategoryList); }
        }

        private string comment = "";
        public string Comment
        {
            get { return comment; }
            set { comment = value; OnPropertyChanged(() => Comment); }
        }
    }
}
