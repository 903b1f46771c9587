/*
 * Holds one datasource's identity, endpoint, authentication text and timestamps; no behaviour or
 * validation.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Datasource Information
/// </summary>
public class DatasourceInfo
{
    public short DataSourceId { get; set; }
    public string McInstanceId { get; set; }
    public string DataSourceName { get; set; }
    public string DataSourceDesc { get; set; }
    public string BaseUrl { get; set; }
    public string ApiAuthentication { get; set; }
    public string EnrollmentId { get; set; }
    /// <summary>
    /// Stored as given; this class fixes no DateTime kind or zone.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public DateTime ModifiedAt { get; set; }
}
