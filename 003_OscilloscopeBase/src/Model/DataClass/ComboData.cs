/*
 * Display text and value pair for combo-box items. Its setters raise no change notification, even
 * though it derives from the notifying base class.
 */
using OscilloscopeBase.General;

namespace OscilloscopeBase.Model.DataClass
{
    public class ComboData : NotifyPropertyChangedModel
    {
        private string displayString;
        public string DisplayString
        {
            get { return displayString; }
            set { displayString = value; }
        }

        private string value;
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
