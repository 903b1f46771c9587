/*
 * Looks up localized strings by key and formats them only when arguments are passed.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Windows.ApplicationModel.Resources;

namespace PRIDARA.WinUI.Helpers;

public sealed class ResourceManager(ResourceLoader loader)
{
    public string Get(string key, params object[] args)
    {
        var value = loader.GetString(key);

        return args.Length == 0 ? value : string.Format(value, args);
    }
}
