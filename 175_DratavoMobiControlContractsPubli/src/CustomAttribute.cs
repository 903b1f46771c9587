/*
 * Defines a custom attribute: its name, its data type, an optional array of enum values, and
 * whether it propagates to devices.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class CustomAttribute
    {
        public string Name { get; set; }

        public CustomAttributeDataType CustomAttributeDataType { get; set; }

        public string[] EnumValues { get; set; }

        public bool PropagateToDevice { get; set; }
    }
}
