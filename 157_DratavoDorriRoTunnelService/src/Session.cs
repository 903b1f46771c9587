using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security;
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Tunnel.Service
{
	public abstract class Session : ISession
	{
		protected ISessionChannel _channel;
		protected CancellationToken _token;
		private const string BlankUrlSpaceValue = "d";
		
		public Session(ISessionChannel channel, CancellationToken token)
		{
			_channel = channel;
			_token = token;
			Log.Event($"[Session {SessionId}]: Session created.");
		}
		
		public int SessionId => GetHashCode();
		
		public ISessionChannel Channel => _channel;

		public abstract Task Process(HttpListenerContext context);

		/// <summary>
		/// Parses a service request URL into its identifier components.
		/// </summary>
		/// <param name="path">The service request URL.</param>
		/// <returns>
		/// An array with four items consisting of MobiControl Deployment endpoint ID, device URL space,
		/// package name and relative path (e.g. html5/index.html).
		/// </returns>
		public static string[] ParseRequestUrl(string path)
		{
			var position = path.IndexOf(HttpTunnelService.ServicePath, StringComparison.CurrentCultureIgnoreCase);
			if (position < 0)
				return null;

			var parts = new string[4];

			position += HttpTunnelService.ServicePath.Length;
			for (int i = 0; i < 3; i++)
			{
				int next = path.IndexOf('/', position);
				if (next < 0)
					next = path.IndexOf('?', position);
				var part = path.Substring(position, next >= position ? next - position : path.Length - position);
				
				parts[i] = (BlankUrlSpaceValue == part || part.Length == 0 ? null : part);
				position = next + 1;

				if (next < 0)
					break;
			}

			if (string.IsNullOrEmpty(parts[0]))
				return null;
			if (position > 0)
				parts[3] = path.Substring(position);

			return parts;
		}


		/// <summary>
		/// Extracts MobiControl request base URL from a service request URL.
		/// </summary>
		/// <param name="url">The url</param>
		/// <returns>The base URL.</returns>
		public static string GetBaseUrl(string url)
		{
			var position = url.IndexOf(HttpTunnelService.ServicePath, StringComparison.CurrentCultureIgnoreCase);
			if (position < 0)
				return null;

			// Get the deployment endpoint, device URL space and package name.
			var mcUrl = ParseRequestUrl(url);
			if (mcUrl == null)
				return null;

			return url.Substring(0, position + HttpTunnelService.ServicePath.Length) + 
					mcUrl[0] + "/" +
					(string.IsNullOrEmpty(mcUrl[1]) ? BlankUrlSpaceValue: Uri.EscapeDataString(mcUrl[1])) + "/" +
					(string.IsNullOrEmpty(mcUrl[2]) ? BlankUrlSpaceValue : mcUrl[2]) + "/";
		}
	}
}
