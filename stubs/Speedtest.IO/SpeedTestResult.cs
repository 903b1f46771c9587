// Stands for the Speedtest.IO library (not served): its one DTO, a speed test's outcome.
// 124's LvNetTestFeed imports the namespace; its own Outgoing.SpeedTestResult is the one it uses.
namespace Speedtest.IO;

public class SpeedTestResult
{
    public string Type { get; set; }
    public long? Speed { get; set; }
    public string Data { get; set; }
    public int? Error { get; set; }
}
