// Stand-in for the outside plotting library Microsoft.Research.DynamicDataDisplay (not served by NuGet).
// Axes and the scope's static tick/label settings. Nothing here is drawn.
using System;

namespace Microsoft.Research.DynamicDataDisplay.Charts {
    /// <summary>
    /// What ChartPlotter.MainHorizontalAxis holds.
    /// </summary>
    public abstract class HorizontalAxis { }

    public class HorizontalIntegerAxis : HorizontalAxis { }

    /// <summary>
    /// A DateTime is its Ticks as a double. A double holds present-day ticks only to the nearest 128,
    /// so ConvertFromDouble(ConvertToDouble(t)) gives t back to within 64 ticks (6.4 microseconds);
    /// ConvertToDouble(ConvertFromDouble(x)) gives back exactly every x that ConvertToDouble returns.
    /// </summary>
    public class HorizontalDateTimeAxis : HorizontalAxis {
        public double ConvertToDouble(DateTime dateTime) {
            return dateTime.Ticks;
        }

        public DateTime ConvertFromDouble(double value) {
            return new DateTime((long)value);
        }
    }

    /// <summary>
    /// Value of one Y division of the scope (read by the scope; default 1).
    /// </summary>
    public static class NumericTicksProvider {
        public static double ScopeSpan = 1;
    }

    /// <summary>
    /// Y division value and bool-axis flag of the scope's labels (set by the scope).
    /// </summary>
    public static class ExponentialLabelProvider {
        /// <summary>The same Y division value as NumericTicksProvider.ScopeSpan, under the name the scope sets.</summary>
        public static double ScopeSpan {
            get { return NumericTicksProvider.ScopeSpan; }
            set { NumericTicksProvider.ScopeSpan = value; }
        }
        public static bool UsingBoolAxis = false;
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes {
    /// <summary>
    /// X division span of the scope, in samples (default 5).
    /// </summary>
    public static class IntegerTicksProvider {
        public static int ScopeStep = 5;
    }
}

// Imported by the programs, but no type of it is used.
namespace Microsoft.Research.DynamicDataDisplay.Charts.DataToScreenTransforms {
    internal static class NamespacePlaceholder { }
}
