/*
 * Holds per-service-type registration rules as nullable flags, where null means unset. Two shared
 * defaults give fixed rule sets. The constructor that takes the attribute maps each of its
 * three-way enum values to true, false or null.
 */
namespace Dratavo.DependencyInjection.Implementation
{
    internal class ServiceTypeConfiguration
    {
        /// <summary>
        /// Duplicates are allowed and keyed duplicates are not;
        /// AutoRegisterKeyedToNonKeyedEnumerable stays null.
        /// </summary>
        internal static ServiceTypeConfiguration DefaultNonDratavo = new()
        {
            AllowDuplicateRegistration = true,
            AllowKeyedDuplicateRegistration = false
        };

        /// <summary>
        /// Forbids both plain and keyed duplicates, so the metadata checks in the dependency
        /// providers throw when asked for all services.
        /// </summary>
        internal static ServiceTypeConfiguration DefaultDratavo = new()
        {
            AllowDuplicateRegistration = false,
            AllowKeyedDuplicateRegistration = false
        };

        internal ServiceTypeConfiguration()
        {
        }

        internal ServiceTypeConfiguration(EnumerableServiceAttribute attribute)
        {
            // Any enum value other than Allow or Forbidden maps to null, leaving the rule unset.
            AllowDuplicateRegistration = attribute.MultipleRegistration switch
            {
                MultipleRegistration.Allow => true,
                MultipleRegistration.Forbidden => false,
                _ => null
            };
            AllowKeyedDuplicateRegistration = attribute.MultipleKeyedRegistration switch
            {
                MultipleKeyedRegistration.Allow => true,
                MultipleKeyedRegistration.Forbidden => false,
                _ => null
            };
            AutoRegisterKeyedToNonKeyedEnumerable = attribute.KeyedToEnumerable switch
            {
                KeyedToEnumerable.Allow => true,
                KeyedToEnumerable.Forbidden => false,
                _ => null
            };

            // Fallback values are applied only when all three rules are unset. For example, an
            // attribute setting only MultipleRegistration.Forbidden keeps false and leaves the
            // other two null.
            if (AllowDuplicateRegistration is null && AllowKeyedDuplicateRegistration is null && AutoRegisterKeyedToNonKeyedEnumerable is null)
            {
                // This combination makes Enumerable read true.
                AllowDuplicateRegistration = true;
                AllowKeyedDuplicateRegistration = false;
                AutoRegisterKeyedToNonKeyedEnumerable = true;
            }
        }

        public bool? LogRegistration { get; set; }
        public bool? AllowRegistration { get; set; }
        public bool? AllowDuplicateRegistration { get; set; }
        public bool? AllowKeyedDuplicateRegistration { get; set; }
        public bool? AutoRegisterKeyedToNonKeyedEnumerable { get; set; }
        public bool Enumerable
        {
            // Both flags must be exactly true; null counts as false.
            get => AllowDuplicateRegistration == true && AutoRegisterKeyedToNonKeyedEnumerable == true;
            set
            {
                // Assigning false changes nothing, so this setter can turn the flags on but cannot
                // clear them.
                if (value is true)
                {
                    AllowDuplicateRegistration = true;
                    AutoRegisterKeyedToNonKeyedEnumerable = true;
                }
            }
        }
    }
}
