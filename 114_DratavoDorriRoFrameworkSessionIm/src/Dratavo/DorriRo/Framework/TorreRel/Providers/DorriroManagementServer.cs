namespace Dratavo.DorriRo.Framework.TorreRel.Providers
{
    /// <summary>
    /// A DorriRo host as listed in the TorreRel application extension.
    /// </summary>
    public class DorriroManagementServer
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
