namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// White-space test for <see cref="string"/>.
    /// </summary>
    public static class StringWhiteSpaceExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
