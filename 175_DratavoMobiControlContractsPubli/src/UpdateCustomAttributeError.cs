/*
 * Reports one failed attribute update: the attribute name, its data type, the rejected value and
 * the error message.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class UpdateCustomAttributeError
    {
        public string Name { get; set; }

        public CustomAttributeDataType DataType { get; set; }

        public string Value { get; set; }
            
        public string ErrorMessage { get; set; }
    }
}
