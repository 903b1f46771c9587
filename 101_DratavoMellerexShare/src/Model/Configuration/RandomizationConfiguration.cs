/*
 * Randomization settings: a start and end time plus a failure timeout in seconds.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class RandomizationConfiguration
    {
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public int FailureTimeoutSec { get; set; }
    }
}
