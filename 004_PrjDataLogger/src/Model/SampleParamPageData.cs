/*
 * Holds the bindable state of the sampling-parameter page: sample count and period as text, the
 * two choices for a full memory, the sampling-source rows and the selected row. Each setter stores
 * the value and raises a change notification through NotifyPropertyChangedModel, using a lambda
 * for the property name, so bound controls refresh. No parsing or validation happens here.
 */
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.CustomizedException;
using System.Collections.ObjectModel;
using OscilloscopeBase.General;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows;

namespace Prj_DataLogger.Model
{
    public class SampleParamPageData:NotifyPropertyChangedModel
    {
        #region 記錄logger量測參數
        /// <summary>
        /// Kept as strings so the bound text can hold any input; the defaults are 100 points and a
        /// period of 1.
        /// </summary>
        string txtSamplePoints = "100";
        public string TxtSamplePoints
        {
            get { return txtSamplePoints; }
            set
            {
                txtSamplePoints = value;
                // The notification is raised on every set, even when the value is unchanged.
                OnPropertyChanged(() => TxtSamplePoints);
            }
        }
        string txtSamplePeriod = "1";
        public string TxtSamplePeriod
        {
            get { return txtSamplePeriod; }
            set
            {
                txtSamplePeriod = value;
                OnPropertyChanged(() => TxtSamplePeriod);
            }
        }

        /// <summary>
        /// The two flags start as a matching pair (stop true, continue false); setting one here
        /// does not clear the other.
        /// </summary>
        bool rbActStopRecordWhenFull = true;
        public bool RbActStopRecordWhenFull
        {
            get { return rbActStopRecordWhenFull; }
            set
            {
                rbActStopRecordWhenFull = value;
                OnPropertyChanged(() => RbActStopRecordWhenFull);
            }
        }
        bool rbActContRecordWhenFull = false;
        public bool RbActContRecordWhenFull
        {
            get { return rbActContRecordWhenFull; }
            set 
            {
                rbActContRecordWhenFull = value;
                OnPropertyChanged(() => RbActContRecordWhenFull);
            }
        }

        private ObservableCollection<Table_SamplingSource> dgSampleSrc
            = new ObservableCollection<Table_SamplingSource>();
        /// <summary>
        /// There is no setter, so the collection instance never changes; bindings follow adds and
        /// removes through ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<Table_SamplingSource> DgSampleSrc
        {
            get { return dgSampleSrc; }
        }

        /// <summary>
        /// Stays null until a row is selected.
        /// </summary>
        private Table_SamplingSource dgSampleSrcSelectedItem = null;
        public Table_SamplingSource DgSampleSrcSelectedItem
        {
            get { return dgSampleSrcSelectedItem; }
            set
            {
                dgSampleSrcSelectedItem = value;
                OnPropertyChanged(() => DgSampleSrcSelectedItem);
            }
        }
        #endregion
    }
}
