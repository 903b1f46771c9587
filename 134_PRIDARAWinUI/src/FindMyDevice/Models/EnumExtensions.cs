/*
 * Turns an enum member's PascalCase name into spaced words.
 */
using System.Text.RegularExpressions;

namespace PRIDARA.WinUI.FindMyDevice.Models;

public static partial class EnumExtensions
{
    public static string ToSpacedString(this Enum value)
    {
        string name = value.ToString();

        // VeryClose becomes "Very Close"; \B stops a space before the first letter.
        return SpacedStringRegex().Replace(name, " $1");
    }

    [GeneratedRegex("(\\B[A-Z])", RegexOptions.None, 10000)]
    private static partial Regex SpacedStringRegex();
}
