/*
 * Wraps a string in ANSI escape sequences so that a console which understands them shows the text
 * in a chosen color. The color code comes first, then the text, then a sequence that restores the
 * default foreground and normal intensity. Bright ConsoleColor values are drawn as bold plus the
 * matching base color.
 */
using System;

namespace Dratavo.DorriRo.Service.Insight.TlaInfrastructure
{
    public static class AnsiEscapeConsoleExtensions
    {
        /// <summary>
        /// ESC[39m restores the default foreground color and ESC[22m turns off bold, which undoes
        /// both parts of any code below.
        /// </summary>
        private const string Reset = "\u001B[39m\u001B[22m";

        public static string ForegroundColor(this string value, ConsoleColor color)
        {
            return GetColorCode(color) + value + Reset;
        }

        private static string GetColorCode(ConsoleColor c)
        {
            // Any color not listed, such as DarkGray, maps to Reset, so that text shows uncolored.
            return c switch
            {
                ConsoleColor.Black => "\u001B[30m",
                ConsoleColor.DarkRed => "\u001B[31m",
                ConsoleColor.DarkGreen => "\u001B[32m",
                ConsoleColor.DarkYellow => "\u001B[33m",
                ConsoleColor.DarkBlue => "\u001B[34m",
                ConsoleColor.DarkMagenta => "\u001B[35m",
                ConsoleColor.DarkCyan => "\u001B[36m",
                ConsoleColor.Gray => "\u001B[37m",
                ConsoleColor.Red => "\u001B[1m\u001B[31m",
                ConsoleColor.Green => "\u001B[1m\u001B[32m",
                ConsoleColor.Yellow => "\u001B[1m\u001B[33m",
                ConsoleColor.Blue => "\u001B[1m\u001B[34m",
                ConsoleColor.Magenta => "\u001B[1m\u001B[35m",
                ConsoleColor.Cyan => "\u001B[1m\u001B[36m",
                ConsoleColor.White => "\u001B[1m\u001B[37m",
                _ => Reset
            };
        }
    }
}
