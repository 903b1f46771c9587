/*
 * Base server record holding a name and a status, extended by the deployment, management and other
 * server types.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
	public class Server
	{
		/// <summary>
		/// Server name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the status of the server.
		/// </summary>
		public ServerStatus Status { get; set; }
	}
}
