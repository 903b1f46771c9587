/*
 * Describes one entry of a nested information list: display text, an optional value, child
 * entries, and the font, brush and enabled flag used to render it. Instances come only from the
 * three factories, which read fonts and colors from the running application's resources, so
 * Application.Current must already be set up.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;

namespace PRIDARA.WinUI.Helpers;

public class InfoMap
{
    public string Content { get; }
    public string Value { get; }
    public List<InfoMap> Members { get; }
    public FontFamily Font { get; }
    public SolidColorBrush Color { get; }
    public bool IsEnabled { get; }

    private InfoMap(string content, string value, List<InfoMap> members,
                    FontFamily font, SolidColorBrush color, bool isEnabled)
    {
        Content = content;
        Value = value;
        // A null list becomes an empty one, so Members is never null.
        Members = members ?? [];
        Font = font;
        Color = color;
        IsEnabled = isEnabled;
    }

    public static InfoMap CreateWithMembers(string content, List<InfoMap> members)
    {
        return new InfoMap(
            content,
            null,
            members,
            (FontFamily) Application.Current.Resources["rubik_bold"],
            (SolidColorBrush) Application.Current.Resources["white"],
            true
        );
    }

    public static InfoMap CreateSingle(string content)
    {
        return new InfoMap(
            content,
            null,
            [],
            (FontFamily) Application.Current.Resources["rubik_regular"],
            new SolidColorBrush((Windows.UI.Color) Application.Current.Resources["gray_500"]),
            false
        );
    }

    public static InfoMap CreateWithValue(string content, string value)
    {
        // Content joins the label and the value, so "Size" and "4 GB" give "Size:   4 GB", while
        // Value keeps the bare value.
        return new InfoMap(
            content + ":   " + value,
            value,
            [],
            (FontFamily) Application.Current.Resources["rubik_bold"],
            new SolidColorBrush((Windows.UI.Color) Application.Current.Resources["gray_500"]),
            false
        );
    }
}
