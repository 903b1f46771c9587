/*
 * Replaces null or empty strings with "Not Available"; whitespace passes through.
 */
namespace PRIDARA.WinUI.Helpers;

public static class StringExtensions
{
    public static string OrNotAvailable(this string value)
    {
        return string.IsNullOrEmpty(value) ? "Not Available" : value;
    }
}
