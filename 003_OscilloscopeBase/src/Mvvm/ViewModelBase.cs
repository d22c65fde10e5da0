using OscilloscopeBase.General;

namespace OscilloscopeBase.Mvvm
{
    /// <summary>
    /// Base of the dialog view models; it raises PropertyChanged the same way as the data classes.
    /// </summary>
    public class ViewModelBase : NotifyPropertyChangedModel
    {
    }
}
