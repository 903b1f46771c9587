/*
 * Keeps the log level shown by the config page as an observable property. It starts empty, and
 * copying a model in through FromModel raises change notifications for bindings.
 */
namespace PRIDARA.WinUI.Pages.Configuration;


using CommunityToolkit.Mvvm.ComponentModel;

using MediatR;

using Microsoft.Extensions.DependencyInjection;

using WinRT;

internal partial class ConfigPageViewModel : ObservableObject
{
    [ObservableProperty]
    private string _logLevel = "";

    public void FromModel(ConfigPageModel model)
    {
        LogLevel = model.LogLevel;
    }
}
