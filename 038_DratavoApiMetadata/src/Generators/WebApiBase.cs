using System;
using System.Globalization;
using System.Text;

namespace Dratavo.Api.Metadata.Generators
{
    /// <summary>
    /// Base class of the preprocessed WebApi text template: collects the text the template writes.
    /// </summary>
    internal class WebApiBase
    {
        /// <summary>
        /// The text written so far.
        /// </summary>
        protected StringBuilder GenerationEnvironment { get; } = new StringBuilder();

        /// <summary>
        /// Turns values into text with the invariant culture.
        /// </summary>
        protected ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        /// <summary>
        /// Appends text to the generated output.
        /// </summary>
        public void Write(string textToAppend)
        {
            GenerationEnvironment.Append(textToAppend);
        }

        /// <summary>
        /// Turns values into text with the invariant culture.
        /// </summary>
        public class ToStringInstanceHelper
        {
            public string ToStringWithCulture(object objectToConvert)
            {
                return Convert.ToString(objectToConvert, CultureInfo.InvariantCulture);
            }
        }
    }
}
