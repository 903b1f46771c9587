namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    /// <summary>
    /// Determines the kind of LiveView query to execute.
    /// </summary>
    enum ParsedQueryKind
    {
        /// <summary>
        /// Implicitly 0, 1 and 2, so reordering changes the numeric values.
        /// </summary>
        DeviceTopics,
        TopicMetadata,
        CountDevices
    }

}
