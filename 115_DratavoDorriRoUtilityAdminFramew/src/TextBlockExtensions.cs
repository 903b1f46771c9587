using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

/// <summary>
/// A class that provides extension of the tool tip for <seealso cref="TextBlock" /> if the text is trimmed.
/// </summary>
public static class TextBlockExtensions
{
    /// <summary>
    /// Defines a dependency property with auto tool tip feature when text is trimmed.
    /// </summary>
    public static readonly DependencyProperty AutoTooltipWhenTrimmedProperty =
        DependencyProperty.RegisterAttached(
            "AutoTooltipWhenTrimmed",
                typeof(bool),
                typeof(TextBlockExtensions),
                new PropertyMetadata(false, OnAutoTooltipWhenTrimmedChanged));

    /// <summary>
    /// Sets the auto tool tip feature value when text is trimmed.
    /// </summary>
    public static void SetAutoTooltipWhenTrimmed(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoTooltipWhenTrimmedProperty, value);
    }

    /// <summary>
    /// Gets the auto tool tip feature value when text is trimmed.
    /// </summary>
    public static bool GetAutoTooltipWhenTrimmed(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoTooltipWhenTrimmedProperty);
    }

    private static void OnAutoTooltipWhenTrimmedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock)
        {
            return;
        }

        // Unsubscribing first keeps repeated true values from attaching the handler twice.
        textBlock.SizeChanged -= OnTextBlockSizeChanged;
        if ((bool)e.NewValue)
        {
            textBlock.SizeChanged += OnTextBlockSizeChanged;
        }
    }

    private static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not TextBlock textBlock)
        {
            return;
        }

        var typeface = new Typeface(
            textBlock.FontFamily,
            textBlock.FontStyle,
            textBlock.FontWeight,
            textBlock.FontStretch);

        // The text is measured without wrapping, at full font size and with pixels-per-dip 1.
        var formattedText = new FormattedText(
            textBlock.Text,
            CultureInfo.CurrentCulture,
            textBlock.FlowDirection,
            typeface,
            textBlock.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            1);

        // The tooltip is shown only while the natural text width is greater than the rendered
        // width. It is recalculated only on size changes, not when the text changes.
        var matchesWidth = formattedText.Width > textBlock.ActualWidth;
        textBlock.ToolTip = matchesWidth ? textBlock.Text : null;
    }
}
