using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

/// <summary>
/// Raises PropertyChanged for the admin view models and bound data objects.
/// </summary>
public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
    {
        NotifyPropertyChanged(((MemberExpression)property.Body).Member.Name);
    }

    /// <summary>
    /// An empty property name tells bindings that every property changed.
    /// </summary>
    protected void NotifyAllPropertiesChanged()
    {
        NotifyPropertyChanged(string.Empty);
    }
}
