namespace Dratavo.DorriRo.Framework.Core
{
    using System.Diagnostics.CodeAnalysis;

    using global::Newtonsoft.Json.Converters;

    /// <summary>
    /// Overrides the default date time format for the serializer
    /// The serializer will then respect the converter and serialize into the new format
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IsoDateConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsoDateConverter"/> class.
        /// </summary>
        public IsoDateConverter()
        {
            // Date-only output: the time part and offset are dropped when serializing.
            base.DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
