/*
 * Retry settings for fetching coturn info: interval and maximum retry count.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class FetchCoturnInfoRetryConfiguration
    {
        public int RetryIntervalMin { get; set; }
        public int MaximumRetryCount { get; set; }
    }
}
