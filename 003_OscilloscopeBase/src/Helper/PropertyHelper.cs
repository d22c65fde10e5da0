/*
 * Raises PropertyChanged with a name taken from a lambda such as () => Culture, so the name
 * follows renames. Nothing happens when there are no subscribers.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace OscilloscopeBase.Helper
{
    /// <summary>
    /// <example>
    /// PropertyHelper.PropertyChanged<int>(this.PropertyChanged, this, () => Culture);
    /// </example> 
    /// </summary>
    public static class PropertyHelper
    {
        public static void PropertyChanged<T>(PropertyChangedEventHandler propertyChanged, object sender, Expression<Func<T>> propertyExpression)
        {
            if (propertyChanged != null)
                propertyChanged(sender, new PropertyChangedEventArgs(GetPropertyName(propertyExpression)));
        }

        public static string GetPropertyName<T>(Expression<Func<T>> exp)
        {            
            // Throws InvalidCastException unless the lambda body is a member access.
            return ((MemberExpression)exp.Body).Member.Name;
        }

        
    }
}
