/*
 * Vertical scale of one scope channel, measured against a parent channel's scale. Setting Div on a
 * child rescales its TransformMax so that the child's range maps onto the parent's.
 */
namespace OscilloscopeBase.Model {
    public class ScopeAxisScale {
        public ScopeAxisScale(ScopeAxisScale parent) {
            this.parent = parent;
        }

        public double DefaultDiv {
            get { return defaultDiv; }
        }

        public double TransformMin {
            get { return transformMin; }
        }

        public double TransformMax {
            get { return transformMax; }
            set { transformMax = value; }
        }

        /// <summary>
        /// Only child scales react. On a scale with no parent the setter does nothing, so a
        /// parent's Div stays 1. A value of zero or less becomes 1. Example: with a parent
        /// TransformMax of 100, setting a child's Div to 2 gives the child a TransformMax of 200.
        /// </summary>
        public double Div {
            get { return div; }
            set {
                if (parent != null) {
                    double newVal = value;
                    if (newVal <= 0) newVal = defaultDiv;
                    div = newVal;
                    TransformMax = parent.TransformMax * (div / parent.Div);
                }
            }
        }

        /// <summary>
        /// ScopeChannel reads this when it adds dots, to lift a child trace by whole divisions.
        /// </summary>
        public int ShiftDivs {
            get { return shiftDivs; }
            set { shiftDivs = value; }
        }

        private ScopeAxisScale parent = null;
        private const double defaultDiv = 1;
        private const double transformMin = 0;
        private double transformMax = 100;    // In fact, rect.yMax might not be 100...
        private double div = defaultDiv;
        private int shiftDivs = 0;
    }
}
