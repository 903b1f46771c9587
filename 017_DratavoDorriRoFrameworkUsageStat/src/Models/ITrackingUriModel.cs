/*
 * Describes one tracked request by its user, session, request type, and the path and query of two
 * URIs.
 */
namespace Dratavo.DorriRo.Framework.UsageStatistics.Models
{
    public interface ITrackingUriModel
    {
        string User { get; set; }
        string AngularUriPath { get; set; }
        string AngularUriQuery { get; set; }
        string ResourceUriPath { get; set; }
        string ResourceUriQuery { get; set; }
        string RequestType { get; set; }
        string SessionId { get; set; }
    }
}
