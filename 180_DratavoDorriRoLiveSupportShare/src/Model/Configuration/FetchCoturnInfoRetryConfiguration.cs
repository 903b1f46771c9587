/*
 * Retry settings for fetching Coturn info: an interval value and a retry cap.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class FetchCoturnInfoRetryConfiguration
{
    public int RetryIntervalMin { get; set; }
    public int MaximumRetryCount { get; set; }
}
