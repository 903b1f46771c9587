/*
 * A management server: adds an FQDN, optional port, description, last status time, MAC address and
 * console user count to the base name and status.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public class ManagementServer : Server
    {
		public string Fqdn { get; set; }

		public int? PortNumber { get; set; }

		public string Description { get; set; }

		public DateTime? StatusTime { get; set; }

		public string MacAddress { get; set; }

		public int TotalConsoleUsers { get; set; }
    }
}
