/*
 * One attribute update: the attribute's name and its new value, always as text.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class CustomAttributeUpdateValue
    {
        public string AttributeName { get; set; }

        public string AttributeValue { get; set; }
    }
}
