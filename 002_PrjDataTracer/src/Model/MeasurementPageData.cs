/*
 * Holds the bindable state of a measurement page. It keeps a list of Y-axis choices and the id of
 * the one in use, display strings for the Y1 and Y2 values, their absolute difference, mean,
 * maximum and minimum, and the X1 and X2 distances to the trigger position. It also keeps an
 * X-axis scale, a table of measurement rows and the selected row. Each property stores its value
 * in a backing field, and all but two then call the inherited OnPropertyChanged with a lambda
 * naming themselves. Nothing here validates or derives a value; other code computes the values and
 * writes them in.
 */
using OscilloscopeBase.General;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using System.Collections.ObjectModel;

namespace Prj_DataTracer.Model
{
    /// <summary>
    /// Setters store first and notify second, so a listener that reads the property during the
    /// notification already sees the new value.
    /// </summary>
    public class MeasurementPageData : NotifyPropertyChangedModel
    {
        /// <summary>
        /// Assigning a new collection raises a change for YAxisItems. Adding or removing items in
        /// the existing collection is reported only by the collection's own change events.
        /// </summary>
        private ObservableCollection<ComboData> yAxisItems = new ObservableCollection<ComboData>();
        public ObservableCollection<ComboData> YAxisItems
        {
            get { return yAxisItems; }
            set
            {
                yAxisItems = value;
                this.OnPropertyChanged(() => this.YAxisItems);
            }
        }

        private string yAxisIdInUsing = "";
        public string YAxisIdInUsing
        {
            get
            {
                return yAxisIdInUsing;
            }
            set
            {
                yAxisIdInUsing = value;
                this.OnPropertyChanged(() => this.YAxisIdInUsing);
            }
        }

        private int cbYAxisSelectedIndex = 0;
        public int CbYAxisSelectedIndex
        {
            get
            {
                return cbYAxisSelectedIndex;
            }
            // Unlike most setters here, this one only stores the index and raises no change
            // notification, so a bound view is not told when code changes it. The index starts at
            // 0, the first entry.
            set
            {
                cbYAxisSelectedIndex = value;
            }
        }

        /// <summary>
        /// Each display string starts as "---" and keeps that text until other code writes a
        /// formatted value.
        /// </summary>
        private string txtY1 = "---";
        public string TxtY1
        {
            get { return txtY1; }
            set
            {
                txtY1 = value;
                this.OnPropertyChanged(() => this.TxtY1);
            }
        }

        private string txtY2 = "---";
        public string TxtY2
        {
            get { return txtY2; }
            set
            {
                txtY2 = value;
                this.OnPropertyChanged(() => this.TxtY2);
            }
        }

        private string txtAbsDeltaY = "---";
        public string TxtAbsDeltaY
        {
            get { return txtAbsDeltaY; }
            set { 
                txtAbsDeltaY = value;
                this.OnPropertyChanged(() => this.TxtAbsDeltaY);
            }
        }

        private string txtMean = "---";
        public string TxtMean
        {
            get { return txtMean; }
            set { 
                txtMean = value;
                this.OnPropertyChanged(() => this.TxtMean);
            }
        }

        private string txtMax = "---";
        public string TxtMax
        {
            get { return txtMax; }
            set { 
                txtMax = value;
                this.OnPropertyChanged(() => this.TxtMax);
            }
        }

        private string txtMin = "---";
        public string TxtMin
        {
            get { return txtMin; }
            set { 
                txtMin = value;
                this.OnPropertyChanged(() => this.TxtMin);
            }
        }

        private string txtAbsX1ToTriggPos = "---";
        public string TxtAbsX1ToTriggPos
        {
            get { return txtAbsX1ToTriggPos; }
            set { 
                txtAbsX1ToTriggPos = value;
                this.OnPropertyChanged(() => this.TxtAbsX1ToTriggPos);
            }
        }

        private string txtAbsX2ToTriggPos = "---";
        public string TxtAbsX2ToTriggPos
        {
            get { return txtAbsX2ToTriggPos; }
            set { 
                txtAbsX2ToTriggPos = value;
                this.OnPropertyChanged(() => this.TxtAbsX2ToTriggPos);
            }
        }

        private string txtAbsDeltaX = "---";
        public string TxtAbsDeltaX
        {
            get { return txtAbsDeltaX; }
            set 
            { 
                txtAbsDeltaX = value;
                this.OnPropertyChanged(() => this.TxtAbsDeltaX);
            }
        }

        /// <summary>
        /// Starts at 10, and the setter accepts any short without a range check.
        /// </summary>
        private short xAxisScale = 10;
        public short XAxisScale
        {
            get { return xAxisScale; }
            set 
            { 
                xAxisScale = value;
                this.OnPropertyChanged(() => this.XAxisScale);
            }
        }

        private ObservableCollection<Table_Measurement> dgMeasurement = new ObservableCollection<Table_Measurement>();
        public ObservableCollection<Table_Measurement> DgMeasurement
        {
            get { return dgMeasurement; }
            set 
            { 
                dgMeasurement = value;
                this.OnPropertyChanged(() => this.DgMeasurement);
            }
        }

        /// <summary>
        /// Starts null, meaning no row is selected. Like CbYAxisSelectedIndex, its setter stores
        /// the value without raising a notification.
        /// </summary>
        private Table_Measurement dgMeasurementSelectedItem = null;
        public Table_Measurement DgMeasurementSelectedItem
        {
            get { return dgMeasurementSelectedItem; }
            set { 
                dgMeasurementSelectedItem = value;
            }
        }
    }
}
