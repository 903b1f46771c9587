namespace Dratavo.DependencyInjection
{
    /// <summary>
    /// Declares on a service type how the service collection treats several registrations of it.
    /// Values left at Ignore stay unset; an attribute that sets none makes the type an ordinary
    /// enumerable service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class EnumerableServiceAttribute : Attribute
    {
        public MultipleRegistration MultipleRegistration { get; set; }

        public MultipleKeyedRegistration MultipleKeyedRegistration { get; set; }

        public KeyedToEnumerable KeyedToEnumerable { get; set; }
    }
}
