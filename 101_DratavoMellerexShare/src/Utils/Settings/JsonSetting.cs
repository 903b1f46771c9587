/*
 * Holds the file name and flags for one JSON settings file; ReloadOnChange defaults to true when
 * omitted.
 */
namespace Dratavo.Mellerex.Share.Utils.Settings;

public class JsonSetting
{
    public string FileName { get; set; }
    public bool Optional { get; set; }
    public bool ReloadOnChange { get; set; }

    public JsonSetting(string fileName, bool optional, bool reloadOnChange = true)
    {
        FileName = fileName;
        Optional = optional;
        ReloadOnChange = reloadOnChange;
    }
}
