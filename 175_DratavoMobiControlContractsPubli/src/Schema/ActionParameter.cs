/*
 * Action parameters form a tree: a collection node holds nested parameters, a leaf names one
 * parameter and its data type, and both carry IsRequired.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Schema
{
    public abstract class ActionParameter
    {
        public bool IsRequired { get; set; }
    }

    public class ActionParameterCollectionSchema : ActionParameter
    {
        public IEnumerable<ActionParameter> Parameters { get; set; }
    }

    public class ActionParameterSchema : ActionParameter
    {
        public string ParameterName { get; set; }

        public string ParameterDataType { get; set; }
    }
}
