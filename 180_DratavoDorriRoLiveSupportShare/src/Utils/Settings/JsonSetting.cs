/*
 * Plain holder for a settings file name and two flags, all set at construction; reloadOnChange
 * defaults to true when omitted.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;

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
