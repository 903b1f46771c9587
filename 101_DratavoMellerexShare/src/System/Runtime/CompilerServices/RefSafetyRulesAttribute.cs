/*
 * Module-level marker that records which ref safety rules version applies. The constructor only
 * stores the integer given.
 */
#nullable enable

namespace System.Runtime.CompilerServices
{
    [AttributeUsageAttribute(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int a)
        {
            this.Version = a;
        }
    }
}
