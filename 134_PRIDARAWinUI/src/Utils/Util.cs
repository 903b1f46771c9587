/*
 * Static helpers that build paths under the 32-bit Program Files folder and turn an SVG path into
 * an image source.
 */
using System;
using System.IO;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace PRIDARA.WinUI.Utils;

public class Util
{
    public static string GetProgramFilePath(string path)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), path);
    }

    public static ImageSource ConvertSvgSourcetoImageSource(string svgPath)
    {
        // The Uri constructor throws on a relative path.
        return new SvgImageSource
        {
            UriSource = new Uri(svgPath)
        };
    }
}
