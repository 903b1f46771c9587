/*
 * Message format choices, RFC3164 as 0 and RFC5424 as 1, both syslog message formats.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SystemConfiguration
{
    public enum MessageFormat
    {
        RFC3164 = 0,
        RFC5424
    }
}
