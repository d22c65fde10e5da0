/*
 * Holds the values a measurement page binds to: the Y-axis choices and the one in use, the cursor
 * readouts (Y1, Y2, delta Y, mean, max, min and X distances to the trigger position) as display
 * strings, and a collection of Table_Measurement rows with a selected row. Every property keeps
 * its value in a backing field, and all but the two selection properties raise a change
 * notification through the base model so bound controls refresh. The class computes nothing
 * itself; other code writes results into it as text.
 */
using OscilloscopeBase.General;
using OscilloscopeBase.Model.DataClass;
using System.Collections.ObjectModel;

namespace Prj_DataLogger.Model
{
    /// <summary>
    /// The data need to be binding in MemasurementPage xaml UI
    /// </summary>
    public class MeasurementPageData : NotifyPropertyChangedModel
    {
        /// <summary>
        /// Assigning a new collection raises the YAxisItems notification, while adding or removing
        /// items on the existing instance is reported to bound controls by the collection's own
        /// events instead.
        /// </summary>
        private ObservableCollection<ComboData> yAxisItems = new ObservableCollection<ComboData>();
        private string yAxisIdInUsing = "";
        private int cbYAxisSelectedIndex = 0;
        /// <summary>
        /// Every readout starts as "---" so the page shows a placeholder until a value is written,
        /// and each one holds ready-to-show text rather than a number.
        /// </summary>
        private string txtY1 = "---";
        private string txtY2 = "---";
        private string txtAbsDeltaY = "---";
        private string txtMean = "---";
        private string txtMax = "---";
        private string txtMin = "---";
        private string txtAbsX1ToTriggPos = "---";
        private string txtAbsX2ToTriggPos = "---";
        private string txtAbsDeltaX = "---";
        /// <summary>
        /// Follows the same rule as yAxisItems: a replacement collection must be assigned through
        /// DgMeasurement to notify, while row changes on the current instance notify on their own.
        /// </summary>
        private ObservableCollection<Table_Measurement> dgMeasurement = new ObservableCollection<Table_Measurement>();
        private Table_Measurement dgMeasurementSelectedItem = null;

        public ObservableCollection<ComboData> YAxisItems
        {
            get { return yAxisItems; }
            set
            {
                yAxisItems = value;
                OnPropertyChanged(() => this.YAxisItems);
            }
        }

        public string YAxisIdInUsing
        {
            get { return yAxisIdInUsing; }
            set
            {
                yAxisIdInUsing = value;
                OnPropertyChanged(() => this.YAxisIdInUsing);
            }
        }

        /// <summary>
        /// Unlike most properties here, the setter raises no change notification, so assigning an
        /// index from code does not move a bound control's selection.
        /// </summary>
        public int CbYAxisSelectedIndex
        {
            get { return cbYAxisSelectedIndex; }
            set { cbYAxisSelectedIndex = value; }
        }

        public string TxtY1
        {
            get { return txtY1; }
            set
            {
                txtY1 = value;
                OnPropertyChanged(() => this.TxtY1);
            }
        }

        public string TxtY2
        {
            get { return txtY2; }
            set
            {
                txtY2 = value;
                OnPropertyChanged(() => this.TxtY2);
            }
        }

        public string TxtAbsDeltaY
        {
            get { return txtAbsDeltaY; }
            set
            {
                txtAbsDeltaY = value;
                OnPropertyChanged(() => this.TxtAbsDeltaY);
            }
        }

        public string TxtMean
        {
            get { return txtMean; }
            set
            {
                txtMean = value;
                OnPropertyChanged(() => this.TxtMean);
            }
        }

        public string TxtMax
        {
            get { return txtMax; }
            set
            {
                txtMax = value;
                OnPropertyChanged(() => this.TxtMax);
            }
        }

        public string TxtMin
        {
            get { return txtMin; }
            set
            {
                txtMin = value;
                OnPropertyChanged(() => this.TxtMin);
            }
        }

        public string TxtAbsX1ToTriggPos
        {
            get { return txtAbsX1ToTriggPos; }
            set
            {
                txtAbsX1ToTriggPos = value;
                OnPropertyChanged(() => this.TxtAbsX1ToTriggPos);
            }
        }

        public string TxtAbsX2ToTriggPos
        {
            get { return txtAbsX2ToTriggPos; }
            set
            {
                txtAbsX2ToTriggPos = value;
                OnPropertyChanged(() => this.TxtAbsX2ToTriggPos);
            }
        }

        public string TxtAbsDeltaX
        {
            get { return txtAbsDeltaX; }
            set
            {
                txtAbsDeltaX = value;
                OnPropertyChanged(() => this.TxtAbsDeltaX);
            }
        }

        public ObservableCollection<Table_Measurement> DgMeasurement
        {
            get { return dgMeasurement; }
            set
            {
                dgMeasurement = value;
                OnPropertyChanged(() => this.DgMeasurement);
            }
        }

        /// <summary>
        /// Starts as null, and like CbYAxisSelectedIndex its setter sends no notification, so
        /// setting it from code does not change the selection shown by a bound control.
        /// </summary>
        public Table_Measurement DgMeasurementSelectedItem
        {
            get { return dgMeasurementSelectedItem; }
            set { dgMeasurementSelectedItem = value; }
        }
    }
}
