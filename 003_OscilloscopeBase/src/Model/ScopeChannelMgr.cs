/*
 * Owns the list of channels on one chart. The parent channel is created first and put back on
 * Reset, and every later channel is attached to it as a child. Axis changes swap the chart's main
 * horizontal axis. Division spans go into static fields of the tick and label providers.
 * AutoSeparateChannels and AutoMergeChannels set each child's ShiftDivs. The new shifts reach new
 * dots at once, and old ones after RedrawChart replays the raw samples.
 */
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;
using System;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Windows;
using System.Collections;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.Sources;

namespace OscilloscopeBase.Model {
    public class ScopeChannelMgr {
        public delegate void SetDisplayRect(double yMin, double yMax);
        public event SetDisplayRect SetDisplayViewport;

        public AvailableHorizAxis UsingHorizAxis {
            get { return usingHorizAxis; }
            set {
                usingHorizAxis = value;

                // Channels already in the pool keep the axis type they were built with when
                // computing X in AddOneDot(y) and Redraw. Only channels added later take the new
                // type. The loops only re-bind each line graph's X mapping.
                if (usingHorizAxis == AvailableHorizAxis.IntegerAxis) {
                    plotter.MainHorizontalAxis = new HorizontalIntegerAxis();
                    foreach (ScopeChannel c in pool) {    // No need for public member
                        // The cast holds because each ScopeChannel builds its line graph over an
                        // EnumerableDataSource<Point>.
                        EnumerableDataSource<Point> pointsOfLinePlotter = (EnumerableDataSource<Point>)c.LG.DataSource;
                        pointsOfLinePlotter.SetXMapping(x => x.X);
                    }
                } else if (usingHorizAxis == AvailableHorizAxis.DateTimeAxis) {
                    var dtAxis = new HorizontalDateTimeAxis();
                    plotter.MainHorizontalAxis = dtAxis;
                    foreach (ScopeChannel c in pool) {    // No need for public member
                        EnumerableDataSource<Point> pointsOfLinePlotter = (EnumerableDataSource<Point>)c.LG.DataSource;
                        pointsOfLinePlotter.SetXMapping(x => x.X);
                    }
                }
            }
        }

        public ChartPlotter Plotter {
            get { return plotter; }
        }

        public List<ScopeChannel> Pool {
            get { return pool; }
        }

        public const string ParentChannelName = "ParentChannel";

        private AvailableHorizAxis usingHorizAxis = AvailableHorizAxis.IntegerAxis;
        private ChartPlotter plotter = null;
        private List<ScopeChannel> pool = null;    // A temp object pool
        private ScopeChannel parentChannel = null;    // If using 2.0, cannot set ParentChannel to null .
        private ScopeChannel currentMonitoredChannel = null;

        /// <summary>
        /// pool must exist before UsingHorizAxis is set, because the setter walks it. At that point
        /// the pool is empty, so only the chart's axis changes.
        /// </summary>
        public ScopeChannelMgr(ChartPlotter plotter, AvailableHorizAxis _usingHorizAxis = AvailableHorizAxis.IntegerAxis) {
            this.plotter = plotter;

            // Create member variables
            pool = new List<ScopeChannel>();

            // Create parentChannel ScopeChannel, you have to create it after creating m_pool
            UsingHorizAxis = _usingHorizAxis;
            parentChannel = new ScopeChannel(this.plotter, null, ScopeChannel.ScopeChannelType.ScopeChannelNumeric, ParentChannelName, usingHorizAxis, Colors.YellowGreen);
            pool.Add(parentChannel);
        }

        // Name can be null, or be assigned "" name

        public ScopeChannel AddOneChannel(ScopeChannel.ScopeChannelType channelType, string channelName, Color lineColor) {
            // Each new channel is a child of parentChannel. A null name gets a generated one, and
            // duplicate names are accepted.
            ScopeChannel channel = new ScopeChannel(plotter, parentChannel, channelType, channelName, usingHorizAxis, lineColor);
            pool.Add(channel);

            return channel;
        }
        // End of AddOneChannel




        public ScopeChannel FindChannel(string channelName) {
            // The match is ordinal and case-sensitive. With duplicate names the earliest in the
            // pool wins, and no match returns null.
            for (int i = 0; i < pool.Count; i++) {
                ScopeChannel chObj = pool[i];
                if (chObj.ChannelName.Equals(channelName) == true) {    // CURRENTLY by TagName or variableName...
                    return chObj;
                }
            }
            return null;
        }

        public void RemoveChannel(string channelName) {
            ScopeChannel ch = FindChannel(channelName);

            // A parent is taken off the chart by its line graph, and a child by its injected
            // plotter. An unknown name does nothing.
            if (ch != null) {
                if
                (ch.IsParent == true)
                    plotter.Children.Remove(ch.LG);
                else
                    plotter.Children.Remove(ch.ScopePlotter);

                pool.Remove(ch);
            }
        }

        #region OPERATIONS/ALGORITHMS

#region X division operations
        /// <summary>
        /// ScopeStep is static, so the span applies to every chart that uses IntegerTicksProvider.
        /// </summary>
        public void SetXDivSpan(int divSpan) {
            IntegerTicksProvider.ScopeStep = divSpan;    // Should be 5
        }

        public int GetXDivSpan() {
            return IntegerTicksProvider.ScopeStep;
        }
#endregion

#region Y division operations
        public void SetYDivSpan(double divSpan, bool usingBoolYAxis = false) {
            // Both values are static on ExponentialLabelProvider, so they apply to every chart
            // that uses it.
            ExponentialLabelProvider.ScopeSpan = divSpan;
            ExponentialLabelProvider.UsingBoolAxis = usingBoolYAxis;   // By the way
        }
#endregion

        // This function will return all points from the plotter
        public List<Point>[] GetOriginChannelPoints() {
            // Index i of the result matches pool[i], which RedrawChart relies on when it hands
            // each list back.
            List<Point>[] originPoints = new List<Point>[pool.Count];

            for (int i = 0; i < pool.Count; i++) {
                ScopeChannel ch = pool[i];
                originPoints[i] = ch.GetOriginalPoints();
            }

            return originPoints;
        }

        public void RedrawChart() {
            List<Point>[] originPoints = GetOriginChannelPoints();
            // Stops when there is no child, or when pool[1] holds no samples. Other channels are
            // not checked.
            if (originPoints.Length <= 1 || originPoints[1].Count == 0) return;

            for (int i = 0; i < pool.Count; i++) {
                ScopeChannel ch = pool[i];
                ch.Redraw(originPoints[i]);
            }
        }

        // Only do child trace shifting
        public Hashtable AutoSeparateChannels() {
            // Stacks the children in pool order with the first one highest, separating each by one
            // parent division.
            Hashtable childShifting = new Hashtable();
            double yMaxTraceHeight = NumericTicksProvider.ScopeSpan;    // Can't set it to 0, default = 1
            if (yMaxTraceHeight == 0) yMaxTraceHeight = 1;    // Just to make sure

            // The total height in parent units is each child's span plus one gap of parent Div ×
            // ScopeSpan.
            double totalAmplitudes = 0;
            for (int chIdx = 0; chIdx < pool.Count; chIdx++) {
                ScopeChannel ch = pool[chIdx];
                if (ch != parentChannel) {
                    totalAmplitudes += ch.ToParentYAxisScale(ch.MaxValue - ch.MinValue);
                    totalAmplitudes += (1 * parentChannel.GetYScale().Div * yMaxTraceHeight);    // Normally, one div is enough
                }
            }

            // Needs at least two children. Otherwise the table stays empty and no ShiftDivs
            // changes.
            if (pool.Count > 2) {
                for (int chIdx = 0; chIdx < pool.Count; chIdx++) {
                    ScopeChannel ch = pool[chIdx];
                    if (ch != parentChannel) {
                        double childAmplitude = ch.ToChildYAxisScale(totalAmplitudes);
                        double nowMaxValue = ch.MaxValue;
                        // Example: two children span 0..10 on the parent's scale, with all Div 1
                        // and ScopeSpan 10. The total is 40, so the first child gets
                        // ceil((40-10)/10) = 3 and is drawn at 30..40. The total then drops to 20,
                        // so the second child gets 1 and is drawn at 10..20, one division below.
                        int nowShiftDivs = (int)Math.Ceiling((childAmplitude - nowMaxValue) / (ch.GetYScale().Div * yMaxTraceHeight));
                        childShifting.Add(ch, nowShiftDivs);

                        // No matter which scope to view, always keep the same ShiftDivs !
                        // Shift only with reference to parentChannel
                        ch.GetYScale().ShiftDivs = nowShiftDivs;

                        // Removing this child's share lowers the target top for the next child by
                        // its span plus one gap.
                        totalAmplitudes -= ch.ToParentYAxisScale(ch.MaxValue - ch.MinValue);
                        totalAmplitudes -= (1 * parentChannel.GetYScale().Div * yMaxTraceHeight);
                    }
                }
            }
            return childShifting;
        }

        public Hashtable AutoMergeChannels() {
            double yMaxTraceHeight = NumericTicksProvider.ScopeSpan;    // Can't set it to 0, default = 1
            if (yMaxTraceHeight == 0) yMaxTraceHeight = 1;    // Just to make sure

            Hashtable childShifting = new Hashtable();
            if (pool.Count > 2) {
                for (int chIdx = 0; chIdx < pool.Count; chIdx++) {
                    ScopeChannel ch = pool[chIdx];
                    if (ch != parentChannel) {
                        double halfAmplitude = (ch.MaxValue - ch.MinValue) / 2;
                        double nowMaxValue = ch.MaxValue;
                        // Centres each child near zero. Example: a child ranging 20..40, with Div
                        // 1 and ScopeSpan 10, gets ceil((10-40)/10) = -3 and is drawn at -10..10.
                        // A child ranging 0..10 gets ceil(-0.5) = 0 and stays where it is.
                        int nowShiftDivs = (int)Math.Ceiling((halfAmplitude - nowMaxValue) / (ch.GetYScale().Div * yMaxTraceHeight));
                        childShifting.Add(ch, nowShiftDivs);

                        // No matter which scope to view, always keep the same ShiftDivs !
                        // Shift only with reference to parentChannel
                        ch.GetYScale().ShiftDivs = nowShiftDivs;
                    }
                }
            }
            return childShifting;
        }

        public void ClearAllChannels() {
            // Empties every channel's samples but keeps the channels and their graphs.
            foreach (ScopeChannel c in pool) {
                c.ClearDots();
            }
        }

        public void Reset() {
            // clear chart
            ClearAllChannels();

            // The parent's line graph stays on the chart, while all InjectedPlotter children, and
            // with them every child trace, are removed. The parent is then put back as the only
            // channel.
            pool.Clear();
            plotter.Children.RemoveAll(typeof(InjectedPlotter));

            parentChannel.ClearDots();
            pool.Add(parentChannel);
        }
#endregion
    }
}
