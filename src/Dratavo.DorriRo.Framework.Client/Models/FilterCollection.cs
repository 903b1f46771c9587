using System.Collections.ObjectModel;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// The filter asked for a list of <typeparamref name="T"/>: one expression per filtered property.
    /// </summary>
    public class FilterCollection<T> : Collection<StringPropertyExpression>
    {
    }
}
