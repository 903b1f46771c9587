namespace Dratavo.Cryptography
{
    /// <summary>
    /// Stand-in for the vendor's old "$1$" value encoding. That encoding is the product's own
    /// hidden format and is not decoded here: values in it are refused; the current format
    /// (host encryption key) is handled by the callers.
    /// </summary>
    public static class SimpleEncoder
    {
        public static string Decrypt(string value, bool unused)
        {
            throw new NotSupportedException("Values in the old \"$1$\" encoding are not supported; enter them again.");
        }
    }
}
