/*
 * Holds the colors for the elements of the scope display: trigger line, baseline, grid,
 * background, the Xc, X1 and X2 vertical lines, and the Y1 and Y2 horizontal lines. Each setter
 * stores the color and then raises PropertyChanged through the base class, naming the property
 * with a lambda. No equality check is made, so assigning the same color still raises a
 * notification.
 */
using System.Windows.Media;

using OscilloscopeBase.General;

namespace OscilloscopeBase.Model.DataClass
{
    public class ScopeDisplayItemsColor : NotifyPropertyChangedModel
    {
        /// <summary>
        /// All nine colors start as Aqua, so until they are assigned they are indistinguishable
        /// from one another.
        /// </summary>
        private Color triggLine = Colors.Aqua;
        public Color TriggLine
        {
            get { return triggLine; }
            set { triggLine = value;
            OnPropertyChanged(() => TriggLine);
            }
        }

        private Color baseLine = Colors.Aqua;
        
        public Color BaseLine
        {
            get { return baseLine; }
            set { baseLine = value;
            OnPropertyChanged(() => BaseLine);
            }
        }

        private Color gridLine = Colors.Aqua;

        public Color GridLine
        {
            get { return gridLine; }
            set { gridLine = value;
            OnPropertyChanged(() => GridLine);
            }
        }

        private Color background = Colors.Aqua;

        public Color Background
        {
            get { return background; }
            set { background = value;
            OnPropertyChanged(() => Background);
            }
        }

        /// <summary>
        /// The three vertical-line colors and the two horizontal-line colors are independent, and
        /// changing one raises a notification for that property only.
        /// </summary>
        private Color xcVertLine = Colors.Aqua;

        public Color XcVertLine
        {
            get { return xcVertLine; }
            set { xcVertLine = value;
            OnPropertyChanged(() => XcVertLine);
            }
        }

        private Color x1VertLine = Colors.Aqua;

        public Color X1VertLine
        {
            get { return x1VertLine; }
            set { x1VertLine = value;
            OnPropertyChanged(() => X1VertLine);
            }
        }

        private Color x2VertLine = Colors.Aqua;

        public Color X2VertLine
        {
            get { return x2VertLine; }
            set { x2VertLine = value;
            OnPropertyChanged(() => X2VertLine);
            }
        }

        private Color y1HorizLine = Colors.Aqua;

        public Color Y1HorizLine
        {
            get { return y1HorizLine; }
            set { y1HorizLine = value;
            OnPropertyChanged(() => Y1HorizLine);
            }
        }

        private Color y2HorizLine = Colors.Aqua;

        public Color Y2HorizLine
        {
            get { return y2HorizLine; }
            set { y2HorizLine = value;
            OnPropertyChanged(() => Y2HorizLine);
            }
        }
    } 
}
