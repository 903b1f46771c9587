using System;

namespace Dratavo.Api.Metadata.Generators
{
    /// <summary>
    /// Transform T4 into CS file
    /// </summary>
    public class WebApiCode : MarshalByRefObject
    {
        /// <summary>
        /// Deriving from MarshalByRefObject lets this object be called across an AppDomain
        /// boundary.
        /// </summary>
        private readonly WebApi _template;

        /// <summary>
        /// INit
        /// </summary>
        public WebApiCode(string assemblyPath)
        {
            // Only the path is stored; nothing is loaded until ToString runs.
            _template = new WebApi(assemblyPath);
        }

        /// <summary>
        /// To string
        /// </summary>
        public override string ToString()
        {
            // Every call reloads the assembly and its XML file and runs the whole template again.
            return _template.TransformText();
        }
    }
}
