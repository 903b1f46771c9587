/*
 * Syslog target settings, plus a test record that pairs those settings with a message and the
 * outcome of sending it.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.SystemConfiguration
{
	public class SyslogConfigurationTest
	{
		public SyslogConfiguration SyslogConfiguration { get; set; }
		public string Message { get; set; }
		public bool? Success { get; set; }
		public System.DateTime? ExecutedOn { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class SyslogConfiguration 
	{
		public bool IsEnabled { get; set; }

		[Required]
		public string Host { get; set; }

		public NetworkProtocol NetworkProtocol { get; set; }

		public MessageFormat MessageFormat { get; set; }

		/// <summary>
		/// Port is optional, but when given it must lie in 1 to 65535, so 514 passes and 0 fails;
		/// Range treats null as valid.
		/// </summary>
		[Range(1,65535)]
		public int? Port { get; set; }
	}
}
