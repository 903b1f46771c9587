using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// A filter on a property: it matches an item whose property has the text of one of the values.
    /// </summary>
    public class StringPropertyExpression
    {
        public string PropertyName { get; set; }

        public IList<string> Values { get; set; } = new List<string>();
    }
}
