namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// Holds the value of an output parameter; it is filled in once the command has run.
    /// </summary>
    public sealed class Ref<T>
    {
        public T Value { get; set; }

        public static implicit operator T(Ref<T> reference) => reference.Value;
    }
}
