// Stand-in for the outside plotting library Microsoft.Research.DynamicDataDisplay (not served by NuGet).
// Only the members the programs use, written from their callers. The plotter draws each line graph as a
// plain polyline mapped into Viewport.Visible, which follows the data as the library's does by default;
// there are no axes, ticks or legend on screen.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay {
    /// <summary>
    /// Something a plotter holds in its Children: a line graph or an injected plotter.
    /// </summary>
    public interface IPlotterElement {
        void OnPlotterAttached(Plotter2D plotter);
        void OnPlotterDetaching(Plotter2D plotter);
    }

    /// <summary>
    /// The elements of one plotter. Adding or removing one redraws the plotter.
    /// </summary>
    public class PlotterChildrenCollection : Collection<IPlotterElement> {
        internal PlotterChildrenCollection(Plotter2D owner) {
            this.owner = owner;
        }

        /// <summary>
        /// Removes every element that is of the given type or derives from it.
        /// </summary>
        public void RemoveAll(Type type) {
            for (int i = Count - 1; i >= 0; i--)
                if (type.IsInstanceOfType(this[i])) RemoveAt(i);
        }

        protected override void InsertItem(int index, IPlotterElement item) {
            base.InsertItem(index, item);
            item.OnPlotterAttached(owner);
            owner.Refresh();
        }

        protected override void RemoveItem(int index) {
            this[index].OnPlotterDetaching(owner);
            base.RemoveItem(index);
            owner.Refresh();
        }

        /////****** Private Varibales ******/////
        private readonly Plotter2D owner;
    }

    /// <summary>
    /// The data rectangle the plotter shows (X from Left to Right, Y from Top up to Bottom, i.e.
    /// Y is the lowest value shown and Y + Height the highest). Starts as (0, 0, 1, 1). After the
    /// points of a line graph change it is their bounds (as FitToView), fitted when next read; a
    /// rectangle the program sets stands until the next change.
    /// </summary>
    public class Viewport2D {
        internal Viewport2D(Plotter2D owner) {
            this.owner = owner;
        }

        public Rect Visible {
            get {
                if (owner.FitPending) {
                    owner.FitPending = false;
                    Rect bounds = owner.DataBounds();
                    if (!bounds.IsEmpty) visible = bounds;
                }
                return visible;
            }
            set {
                owner.FitPending = false;
                visible = value;
                owner.Refresh();
            }
        }

        /////****** Private Varibales ******/////
        private readonly Plotter2D owner;
        private Rect visible = new Rect(0, 0, 1, 1);
    }

    /// <summary>
    /// A plotter of line graphs in data coordinates.
    /// </summary>
    public class Plotter2D : Canvas {
        public Plotter2D() {
            Children = new PlotterChildrenCollection(this);
            Viewport = new Viewport2D(this);
            ClipToBounds = true;
        }

        /// <summary>
        /// Line graphs and injected plotters (hides the Canvas' own UIElement children).
        /// </summary>
        public new PlotterChildrenCollection Children { get; }

        public Viewport2D Viewport { get; }

        /// <summary>
        /// Sets Viewport.Visible to the bounds of the points of every line graph, the hidden
        /// reference line and the lines of injected plotters (in this plotter's Y units) included.
        /// Without any point the visible rectangle stays as it is.
        /// </summary>
        public void FitToView() {
            Rect bounds = DataBounds();
            if (!bounds.IsEmpty) Viewport.Visible = bounds;
        }

        internal Rect DataBounds() {
            Rect bounds = Rect.Empty;
            foreach (KeyValuePair<LineGraph, IEnumerable<Point>> line in Lines())
                foreach (Point p in line.Value)
                    bounds.Union(p);
            return bounds;
        }

        /// <summary>
        /// Set when the points of a line graph change; the view is fitted to them when next read.
        /// </summary>
        internal bool FitPending { get; set; }

        internal virtual void OnDataChanged() {
            FitPending = true;
            Refresh();
        }

        /// <summary>
        /// Each line graph held here or in an injected plotter, with its points in this plotter's units.
        /// </summary>
        internal IEnumerable<KeyValuePair<LineGraph, IEnumerable<Point>>> Lines() {
            foreach (IPlotterElement element in Children) {
                if (element is LineGraph graph) {
                    yield return new KeyValuePair<LineGraph, IEnumerable<Point>>(graph, graph.DataSource.GetPoints());
                } else if (element is InjectedPlotter injected) {
                    foreach (KeyValuePair<LineGraph, IEnumerable<Point>> line in injected.Lines())
                        yield return new KeyValuePair<LineGraph, IEnumerable<Point>>(line.Key,
                            line.Value.Select(p => new Point(p.X, injected.ToMasterY(p.Y))));
                }
            }
        }

        internal virtual void Refresh() {
            InvalidateVisual();
        }

        /// <summary>
        /// Draws every line graph but the virtual reference line as a polyline. Nothing is drawn
        /// while the visible rectangle has no width or no height.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);
            Rect visible = Viewport.Visible;
            if (!(visible.Width > 0 && visible.Height > 0)) return;

            foreach (KeyValuePair<LineGraph, IEnumerable<Point>> line in Lines()) {
                if (line.Key.IsVirtualReference) continue;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open()) {
                    bool first = true;
                    foreach (Point p in line.Value) {
                        Point screen = new Point((p.X - visible.Left) / visible.Width * ActualWidth,
                                                 (visible.Bottom - p.Y) / visible.Height * ActualHeight);
                        if (first) ctx.BeginFigure(screen, false, false);
                        else ctx.LineTo(screen, true, false);
                        first = false;
                    }
                }
                dc.DrawGeometry(null, line.Key.Pen, geometry);
            }
        }
    }

    /// <summary>
    /// The plotter control placed in the windows.
    /// </summary>
    public class ChartPlotter : Plotter2D {
        /// <summary>
        /// Kept for its Visibility only; no legend is drawn.
        /// </summary>
        public Legend Legend { get; } = new Legend();

        /// <summary>
        /// Kept only; the stand-in draws no axis.
        /// </summary>
        public HorizontalAxis MainHorizontalAxis { get; set; }
    }

    /// <summary>
    /// A plotter added to another plotter's Children. Its line graphs are drawn by that plotter, with
    /// their Y values mapped through the vertical transform.
    /// </summary>
    public class InjectedPlotter : Plotter2D, IPlotterElement {
        /// <summary>
        /// Maps childMin onto parentMin and childMax onto parentMax (linear), where parent is the
        /// plotter this one is added to.
        /// </summary>
        public void SetVerticalTransform(double parentMin, double childMin, double parentMax, double childMax) {
            scale = (parentMax - parentMin) / (childMax - childMin);
            offset = parentMin - childMin * scale;
            Refresh();
        }

        void IPlotterElement.OnPlotterAttached(Plotter2D plotter) {
            master = plotter;
        }

        void IPlotterElement.OnPlotterDetaching(Plotter2D plotter) {
            master = null;
        }

        internal double ToMasterY(double y) {
            return y * scale + offset;
        }

        internal override void Refresh() {
            master?.Refresh();
        }

        internal override void OnDataChanged() {
            master?.OnDataChanged();
        }

        /////****** Private Varibales ******/////
        private Plotter2D master = null;
        private double scale = 1;
        private double offset = 0;
    }

    /// <summary>
    /// One line drawn from a point data source; its plotter follows the data when they change.
    /// </summary>
    public class LineGraph : DependencyObject, IPlotterElement {
        public LineGraph(IPointDataSource dataSource, Color color, double thickness) {
            DataSource = dataSource;
            Pen = new Pen(new SolidColorBrush(color), thickness);
            dataSource.DataChanged += (sender, e) => plotter?.OnDataChanged();
        }

        public IPointDataSource DataSource { get; }

        /// <summary>
        /// A virtual reference line is not drawn; its points still count for FitToView.
        /// </summary>
        public bool IsVirtualReference { get; set; }

        internal Pen Pen { get; }

        void IPlotterElement.OnPlotterAttached(Plotter2D plotter) {
            this.plotter = plotter;
        }

        void IPlotterElement.OnPlotterDetaching(Plotter2D plotter) {
            this.plotter = null;
        }

        /////****** Private Varibales ******/////
        private Plotter2D plotter = null;
    }

    /// <summary>
    /// Not drawn; it only carries its Visibility and the VisibleInLegend attached property.
    /// </summary>
    public class Legend : FrameworkElement {
        public static readonly DependencyProperty VisibleInLegendProperty =
            DependencyProperty.RegisterAttached("VisibleInLegend", typeof(bool), typeof(Legend), new PropertyMetadata(true));

        public static void SetVisibleInLegend(DependencyObject obj, bool value) {
            obj.SetValue(VisibleInLegendProperty, value);
        }
    }

    public static class Plotter2DExtensions {
        /// <summary>
        /// Adds a line graph of the data source to the plotter. The description would be the legend
        /// entry; no legend is drawn, so it is not kept.
        /// </summary>
        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color color,
                                             double thickness, string description) {
            LineGraph graph = new LineGraph(pointSource, color, thickness);
            plotter.Children.Add(graph);
            return graph;
        }
    }
}
