using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// The outcome of an operation and the reasons given for it.
    /// </summary>
    public class ResultModel
    {
        public bool Success { get; set; }

        public IList<string> Reasons { get; set; }
    }
}
