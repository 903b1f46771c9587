// Stand-in for CommunityToolkit.WinUI.Notifications (not served): the members PRIDARA.WinTray calls,
// each handed on to the same-named API of the served Microsoft.Toolkit.Uwp.Notifications.
using System;
using Windows.UI.Notifications;
using Uwp = Microsoft.Toolkit.Uwp.Notifications;

namespace CommunityToolkit.WinUI.Notifications;

public enum ToastDuration
{
    Short = Uwp.ToastDuration.Short,
    Long = Uwp.ToastDuration.Long
}

public delegate void CustomizeToast(ToastNotification toast);

public class ToastContentBuilder
{
    private readonly Uwp.ToastContentBuilder _builder = new();

    public ToastContentBuilder SetToastDuration(ToastDuration duration)
    {
        _builder.SetToastDuration((Uwp.ToastDuration)duration);
        return this;
    }

    public ToastContentBuilder AddAppLogoOverride(Uri uri)
    {
        _builder.AddAppLogoOverride(uri);
        return this;
    }

    public ToastContentBuilder AddText(string text, bool? hintWrap = null, int? hintMaxLines = null)
    {
        _builder.AddText(text, hintWrap: hintWrap, hintMaxLines: hintMaxLines);
        return this;
    }

    public void Show() => _builder.Show();

    public void Show(CustomizeToast customize) => _builder.Show(toast => customize(toast));
}
