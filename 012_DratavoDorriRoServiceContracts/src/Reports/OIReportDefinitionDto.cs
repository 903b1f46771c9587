namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The stored report a definition upgrade works on.
    /// </summary>
    public record OIReportDefinitionDto
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
