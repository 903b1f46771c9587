namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// The passcode a tracer must give, and the time window it is valid in.
    /// </summary>
    public sealed class CommTracerAuthSettings
    {
        public DateTime ValidFromUtc { get; set; }

        public DateTime ValidToUtc { get; set; }

        public string Passcode { get; set; }
    }
}
