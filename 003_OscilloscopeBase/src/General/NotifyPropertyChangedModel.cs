using System;
using System.ComponentModel;
using System.Linq.Expressions;

using OscilloscopeBase.Helper;

namespace OscilloscopeBase.General
{
    /// <summary>
    /// Base of the data classes bound to the views. It raises PropertyChanged with the name taken
    /// from a lambda, for example OnPropertyChanged(() =&gt; SymbolName).
    /// </summary>
    public class NotifyPropertyChangedModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            PropertyHelper.PropertyChanged(PropertyChanged, this, propertyExpression);
        }
    }
}
