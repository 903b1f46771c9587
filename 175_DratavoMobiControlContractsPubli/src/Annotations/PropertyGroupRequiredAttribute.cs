/*
 * Validation attribute that judges the decorated property against a named group of sibling
 * properties, with BaseValue counting as unset. The constructor builds the error message from the
 * listed names. IsValid reads the listed properties from the instance by reflection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

using Dratavo.MobiControl.Contracts.PublicApi.Properties;

namespace Dratavo.MobiControl.Contracts.PublicApi.Annotations
{
    public class PropertyGroupRequiredAttribute : ValidationAttribute
    {
        public readonly object BaseValue;
        public readonly string[] GroupProperties;

        public PropertyGroupRequiredAttribute(object baseValue, params string[] groupedProperties)
        {
            BaseValue = baseValue ?? throw new ArgumentNullException("baseValue");
            GroupProperties = groupedProperties ?? throw new ArgumentNullException("groupedProperties");
            ErrorMessageResourceName = "msg_atLeastOneRequired";
            ErrorMessage = string.Format(ValidationMessages.msg_atLeastOneRequired, string.Join(", ", groupedProperties));
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var groupMemberInfo = validationContext.ObjectType.GetProperties().Where(p => GroupProperties.Contains(p.Name)).ToArray();

            // If fewer properties match than names were listed, such as with a misspelled name,
            // validation fails before any value is read.
            if (groupMemberInfo.Length < GroupProperties.Length)
            {
                return new ValidationResult(ErrorMessage);
            }

            var groups = groupMemberInfo.GroupBy(gmi => gmi.Name, gmi => gmi.GetValue(validationContext.ObjectInstance, null)).ToList();

            // Passes when the decorated value equals BaseValue or any listed property equals it.
            // Example: BaseValue 0 with A=0 and B=5 passes even when the decorated value is 3. A
            // null decorated value makes Equals throw.
            if (value.Equals(BaseValue) || groups.Any(grp => grp.All(v => v.Equals(BaseValue))))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(ErrorMessage);
        }
    }
}
