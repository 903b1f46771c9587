namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

/// <summary>
/// A comm server ("landanix", "xds") whose traffic the comm tracer may record.
/// </summary>
public class CommServer
{
    public string Name { get; set; }

    public bool IsSelected { get; set; }
}
