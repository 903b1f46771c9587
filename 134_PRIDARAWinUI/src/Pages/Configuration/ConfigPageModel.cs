/*
 * Carries a log level that the config page view model copies in through FromModel.
 */
namespace PRIDARA.WinUI.Pages.Configuration;

using System.Text.Json;

using MediatR;

internal class ConfigPageModel
{
    public required string LogLevel { get; set; }
}
