#nullable enable

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates that a readonly member does not modify the state of the containing object.</summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
