/*
 * One oscilloscope trace on a DynamicDataDisplay chart, kept in two ring buffers of equal
 * capacity. rawPoints holds every sample as received. points holds the downsampled, type-converted
 * and shifted values that the line graph draws. A parent channel draws straight onto the chart as
 * a hidden reference. Each child draws through its own InjectedPlotter, whose vertical transform
 * maps the child's ScopeAxisScale onto the parent's. Samples enter through AddOneDot, and
 * statistics and cursor lookups read rawPoints. Redraw rebuilds points from a copy of rawPoints
 * after the display type or the shift changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System;
using System.Windows.Media;
using System.Collections;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts.DataToScreenTransforms;
using Microsoft.Research.DynamicDataDisplay.Common;

namespace OscilloscopeBase.Model {
    public class ScopeChannel {
        public static int MONITOR_DOT_COUNT = 202;

        public enum DisplaySelectableDataTypes {
            DefaultSelfType,
            BOOL, WORD, DWORD, INT, DINT, REAL
        };

        public DisplaySelectableDataTypes DWordDisplayType {
            get { return dWordDisplayType; }
            set { dWordDisplayType = value; }
        }

        public enum ScopeChannelType {
            ScopeChannelBool,
            ScopeChannelNumeric,
        }

        public ScopeChannelType ChannelType {
            get { return channelType; }
        }

        /// <summary>
        /// Statistics run over rawPoints, so they see every sample, not just the downsampled ones.
        /// Each Y is reinterpreted by the current DWordDisplayType, and an empty channel reports 0.
        /// </summary>
        public double MaxValue {
            get {
                if (HasPoints)
                    return rawPoints.Max((Point p) => ConvertToSelectedDataType(dWordDisplayType, p.Y));
                else return 0;
            }
        }

        public double MinValue {
            get {
                if (HasPoints)
                    return rawPoints.Min((Point p) => ConvertToSelectedDataType(dWordDisplayType, p.Y));
                else return 0;
            }
        }

        public double SumValue {
            get {
                if (HasPoints)
                    return rawPoints.Sum((Point p) => ConvertToSelectedDataType(dWordDisplayType, p.Y));
                else return 0;
            }
        }

        public double AvgValue {
            get {
                if (HasPoints) return rawPoints.Sum((Point p) => ConvertToSelectedDataType(dWordDisplayType, p.Y)) / rawPoints.Count;
                else return 0;
            }
        }

        public bool HasPoints {
            get { return rawPoints.Count > 0; }
        }

        public string ChannelName {
            get { return channelName; }
            set { channelName = value; }
        }

        public bool IsParent {
            get { return (parent == null); }
        }

        public bool MaxCapacityIsFull {
            get { return dotCounter >= MONITOR_DOT_COUNT; }
        }

        public InjectedPlotter ScopePlotter {
            get { return scopePlotter; }
        }

        public LineGraph LG {
            get { return lG; }
            set { lG = value; }
        }

        // Have to add this form.
        public ScopeChannel(ChartPlotter plotter, ScopeChannel parent, ScopeChannelType channelType, string channelName, AvailableHorizAxis horizontalAxisType, Color lineGraphColor) {
            points = new RingArray<Point>(MONITOR_DOT_COUNT);
            rawPoints = new RingArray<Point>(MONITOR_DOT_COUNT);

            EnumerableDataSource<Point> pointsOfLinePlotter = new EnumerableDataSource<Point>(points);
            this.usingHorizAxis = horizontalAxisType;
            pointsOfLinePlotter.SetXMapping(p => p.X);    // each point has only x and y properties, and we're going to show x and y as they are
            pointsOfLinePlotter.SetYMapping(p => p.Y);

            // parent must be set before the IsParent test below, which reads it. A null name is
            // replaced by the next generated name, but an empty string is kept.
            this.parent = parent;
            this.ChannelName = (channelName != null) ? channelName : GetNewChannelName();

            if (IsParent) {
                yScale = new ScopeAxisScale(null);

                // The parent's graph is always green, whatever lineGraphColor says. It is marked
                // as a virtual reference and hidden from the legend.
                LineGraph parentChannel = plotter.AddLineGraph(pointsOfLinePlotter, Colors.Green, 2, ChannelName);
                parentChannel.IsVirtualReference = true;
                Legend.SetVisibleInLegend(parentChannel, false);
                LG = parentChannel;
            } else {
                // using injected plotter
                yScale = new ScopeAxisScale(this.parent.GetYScale());

                // A child draws through its own InjectedPlotter, which is added below as a child
                // of the chart, so its vertical transform can differ from the parent's. This path
                // needs a non-null parent.
                this.scopePlotter = new InjectedPlotter();
                this.LG = scopePlotter.AddLineGraph(pointsOfLinePlotter, lineGraphColor, 2, ChannelName);
                this.scopePlotter.SetVerticalTransform(this.parent.GetYScale().TransformMin, this.yScale.TransformMin,
                                                  this.parent.GetYScale().TransformMax, this.yScale.TransformMax);

                // THIS MUST KEEP THE VIEW!!!
                plotter.Children.Add(this.scopePlotter);
            }

            this.channelType = channelType;
            dotCounter = 0;
        }

        /// <summary>
        /// Reinterprets the bits of the value after truncating it to an int. INT and WORD read the
        /// low 16 bits as a signed short, DINT and DWORD read the 32 bits as a signed int, and REAL
        /// reads the 32 bits as a float. DefaultSelfType and BOOL return the value unchanged.
        /// Example: 65535 read as INT gives -1, and read as DINT stays 65535.
        /// </summary>
        public static double ConvertToSelectedDataType(DisplaySelectableDataTypes dataType, double originYValue) {
            if (dataType != DisplaySelectableDataTypes.DefaultSelfType &&
                dataType != DisplaySelectableDataTypes.BOOL) {
                byte[] temp = BitConverter.GetBytes((int)originYValue);
                if (dataType == DisplaySelectableDataTypes.INT ||
                    dataType == DisplaySelectableDataTypes.WORD)
                    originYValue = BitConverter.ToInt16(temp, 0);
                else if (dataType == DisplaySelectableDataTypes.DINT ||
                        dataType == DisplaySelectableDataTypes.DWORD)
                    originYValue = BitConverter.ToInt32(temp, 0);
                else                                       // DisplaySelectableDataTypes.REAL
                    originYValue = BitConverter.ToSingle(temp, 0);
            }
            return originYValue;
        }

        // Attention! Only IntegerAxis supports this function !
        public double GetYValueByHorizIntAxis(double x) {
            // Whether use points or rawPoints depends on how y values are set 
            IEnumerable<Point> query = from p in rawPoints
                                      where (Math.Abs(p.X - x) < 0.5)
                                      select p;

            // Returns the first raw sample, in buffer order, whose X lies within 0.5 of x. On the
            // integer axis that is the sample in that column.
            foreach (Point p in query)
                return ConvertToSelectedDataType(dWordDisplayType, p.Y);

            // If no sample is near x, a plain Exception is thrown, so callers must catch it when
            // the cursor is outside the data.
            throw new Exception("not matched ...");
        }

        public double GetYValueByHorizTimeAxis(double xTimeFromTimeAxis) {
            HorizontalDateTimeAxis dateAxis = new HorizontalDateTimeAxis();
            DateTime tmpDateTime = dateAxis.ConvertFromDouble(xTimeFromTimeAxis);
            // Converts the cursor and each sample X to DateTime, keeps the samples within one
            // second and sorts them by distance. The loop below therefore returns the nearest one.
            IOrderedEnumerable<Point> query = from p in rawPoints
                                              where (Math.Abs((dateAxis.ConvertFromDouble(p.X) - tmpDateTime).TotalMilliseconds) < 1000)
                                              orderby Math.Abs((dateAxis.ConvertFromDouble(p.X) - tmpDateTime).TotalMilliseconds)
                                              select p;

            foreach (Point p in query)
                return ConvertToSelectedDataType(dWordDisplayType, p.Y);

            throw new Exception("not matched ...");
        }

        // Have to add this form.
        public void AddOneDot(double y) {
            // On the integer axis X is the next column, dotCounter + 1. On the date-time axis X is
            // the current time converted by the axis. Any other axis leaves X at 0.
            double x = 0;
            if (usingHorizAxis == AvailableHorizAxis.IntegerAxis) {
                x = dotCounter + 1;
            } else if (usingHorizAxis == AvailableHorizAxis.DateTimeAxis) {
                HorizontalDateTimeAxis dtAxis = new HorizontalDateTimeAxis();
                x = dtAxis.ConvertToDouble(DateTime.Now);
            }

            AddOneDot(x, y);
        }

        // Have to add this form.
        public void AddOneDot(double x, double y) {
            rawPoints.Add(new Point(x, y));

            // The stride grows with the running count. Example: at dotCounter 700 the stride is
            // 10, so only dots 700, 710, 720 and so on reach points, while rawPoints gets all of
            // them.
            int downSampleLength = 1;

            if (dotCounter >= 16384)
                downSampleLength = 50;
            else if (dotCounter >= 8192)
                downSampleLength = 30;
            else if (dotCounter >= 4096)
                downSampleLength = 16;
            else if (dotCounter >= 650)
                downSampleLength = 10;
            else
                downSampleLength = 1;

            if (dotCounter % downSampleLength == 0) {
                y = ConvertToSelectedDataType(dWordDisplayType, y);
                // Children are lifted by ShiftDivs × Div × NumericTicksProvider.ScopeSpan.
                // Example: ShiftDivs 2, Div 0.5 and ScopeSpan 10 add 10. The shift is stored in
                // points, so a changed ShiftDivs reaches older dots only after Redraw.
                if (!IsParent)
                    y += (yScale.ShiftDivs * yScale.Div * NumericTicksProvider.ScopeSpan);
                points.Add(new Point(x, y));    // Draw needs to exe ops. on y after downsampling to improve performance.
            }

            // Counts every call, whether the dot is drawn or not, and wraps to 0 when it would
            // reach Int32.MaxValue.
            dotCounter = (dotCounter + 1) % Int32.MaxValue;
        }

        /// <summary>
        /// Drops the oldest point from both buffers and moves the kept points one step left, so the
        /// next dot (X = dotCounter + 1 on the integer axis) comes at the right end. Always returns
        /// an empty Point.
        /// </summary>
        public Point PopOnePoint() {
            points.RemoveAt(0);

            rawPoints.RemoveAt(0);

            // Each buffer is cleared and refilled with copies whose X is reduced by 1, so the
            // stored columns move one step left.
            foreach (RingArray<Point> buffer in new RingArray<Point>[] { points, rawPoints }) {
                List<Point> kept = buffer.Select(p => new Point(p.X - 1, p.Y)).ToList();
                buffer.Clear();
                kept.ForEach(buffer.Add);
            }

            // Example: with points at X 1..202 and dotCounter 202, one pop leaves X 1..201 and
            // dotCounter 201. The next AddOneDot(y) on the integer axis then lands at X 202.
            dotCounter--;
            return new Point();
        }

        /// <summary>
        /// Returns a separate list, so Redraw can clear the buffers while it reads the copy.
        /// </summary>
        public List<Point> GetOriginalPoints() {
            List<Point> originPointsList = new List<Point>();

            foreach (Point p in rawPoints) {
                originPointsList.Add(new Point(p.X, p.Y));
            }

            return originPointsList;
        }

        // ClearDots FIRST
        public void Redraw(List<Point> originPoints) {
            if (originPoints.Count == 0) return;

            ClearDots();
            // On the integer axis dotCounter resumes from the first X instead of 0, so the stride
            // and the final count follow the X values. On the date-time axis it restarts at 0.
            if (usingHorizAxis == AvailableHorizAxis.IntegerAxis)
                dotCounter = (int)(originPoints[0].X);    // Guarantee first dot is keeped

            HorizontalDateTimeAxis dateTimeAxis = new HorizontalDateTimeAxis();
            // Replays the samples through AddOneDot(x, y) with the stored X, so the current
            // display type, stride and ShiftDivs are applied afresh. Samples for any other axis
            // type are not replayed.
            foreach (Point p in originPoints) {
                if (usingHorizAxis == AvailableHorizAxis.IntegerAxis)
                    AddOneDot(p.X, p.Y);
                else if (usingHorizAxis == AvailableHorizAxis.DateTimeAxis)
                    AddOneDot(p.X, p.Y);
            }
        }

        public void ClearDots() {
            // Though RingArray.Clear() may have several sets into Notify list, I don't care here.
            points.Clear();
            rawPoints.Clear();
            dotCounter = 0;
        }

        /// <summary>
        /// Only children rescale. Div becomes div / tickSize, and ScopeAxisScale turns that into
        /// TransformMax = parent TransformMax × Div. Example: div 5 and tickSize 2.5 give Div 2,
        /// and TransformMax 200 for a parent range of 100.
        /// </summary>
        public void SetYDiv(double div, double tickSize) {
            if (!IsParent) {
                yScale.Div = div / tickSize;
                scopePlotter.SetVerticalTransform(parent.GetYScale().TransformMin, yScale.TransformMin,
                                              parent.GetYScale().TransformMax, yScale.TransformMax);
            }
        }

        /// <summary>
        /// Only stores the shift. Dots already drawn keep their old offset until Redraw.
        /// </summary>
        public void SetYShiftDivs(int shiftDivs) {
            if (!IsParent) {
                yScale.ShiftDivs = shiftDivs;
            }
        }

        public ScopeAxisScale GetYScale() {
            return yScale;
        }

        #region Scale conversion
        /// <summary>
        /// Scales by the parent's TransformMax over this channel's TransformMax, and for the parent
        /// itself the ratio is 1. Example: with a child TransformMax of 200 and a parent of 100, a
        /// child span of 50 becomes 25. ToChildYAxisScale turns 25 back into 50.
        /// </summary>
        public double ToParentYAxisScale(double childValue) {
            double parentTransformMax = ((parent == null) ? yScale.TransformMax : parent.GetYScale().TransformMax);
            return parentTransformMax / yScale.TransformMax * childValue;
        }

        public double ToChildYAxisScale(double parentValue) {
            double parentTransformMax = ((parent == null) ? yScale.TransformMax : parent.GetYScale().TransformMax);
            return yScale.TransformMax / parentTransformMax * parentValue;
        }
        #endregion

        #region Private member functions

        static short channelIdx = 1;
        /// <summary>
        /// The counter is static, so generated names run Ch1, Ch2 and on across all channels and
        /// managers.
        /// </summary>
        private static string GetNewChannelName() {
            return "Ch" + channelIdx++;
        }

        #endregion

        #region Private member variables

        ScopeChannel parent = null;
        InjectedPlotter scopePlotter = null;
        DisplaySelectableDataTypes dWordDisplayType = DisplaySelectableDataTypes.DefaultSelfType;
        ScopeChannelType channelType = ScopeChannelType.ScopeChannelBool;
        RingArray<Point> points = null;        // For y value is maybe scaled
        RingArray<Point> rawPoints = null;      // For y value is original
        ScopeAxisScale yScale = null;
        AvailableHorizAxis usingHorizAxis = AvailableHorizAxis.IntegerAxis;    // default
        LineGraph lG = null;

        string channelName;

        // Scope-specific member(s)
        int dotCounter = 0;    //  Cumulative; Wrap around at Int32.MaxValue; the same as column index
        #endregion

    }
}
