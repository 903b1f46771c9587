/*
 * Holds a start and end time pair and a failure timeout in seconds.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class RandomizationConfiguration
{
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public int FailureTimeoutSec { get; set; }
}
