namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The filter a cascading filter hands on to the next one.
    /// </summary>
    public record ReportCascade
    {
        public string Type { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// The label and value a cascading filter shows.
    /// </summary>
    public record ReportTag
    {
        public string FilterLabel { get; set; }

        public object FilterValue { get; set; }
    }

    /// <summary>
    /// The device-server groups a report is limited to.
    /// </summary>
    public record ReportMcGroup
    {
        public string gLst { get; set; }
    }

    /// <summary>
    /// The device a device page of a report is about.
    /// </summary>
    public record ReportSelectedDevice
    {
        public string Id { get; set; }
    }
}
