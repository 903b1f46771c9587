/*
 * A custom attribute as seen on a device: its value and data type, whether it is inherited, and
 * its origin name.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class CustomAttributeInfo
    {
        public string Name { get; set; }

        public string OriginName { get; set; }

        public bool IsInherited { get; set; }

        public string Value { get; set; }

        public CustomAttributeDataType DataType { get; set; }
    }
}
