/*
 * Plain holder that pairs a parameter string with a selected Table_Measurement row. Both start as
 * null, and the setters raise no change notification.
 */
namespace OscilloscopeBase.Model.DataClass
{
	public class MeasurementIsShownData
	{
		public MeasurementIsShownData()
		{
		}
	
		
		private string parameter = null;
        public string Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        private Table_Measurement selectedItem = null;
		public Table_Measurement SelectedItem
		{
		               get { return selectedItem; } 
		               set { selectedItem = value; } 
		}
		
	}
}
