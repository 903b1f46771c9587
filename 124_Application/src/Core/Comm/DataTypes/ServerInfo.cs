using System.Text.Json.Serialization;

namespace Application.Core.Comm.DataTypes;

public record ServerInfo
{
	public string Host { get; private init; } = "";
	public int Port { get; private init; }

	[JsonIgnore]
	public string AsUri => $"{Host}:{Port}";
	private ServerInfo(string host, int port)
	{
		Host = host.Trim();
		Port = port;
	}

	/// <summary>
	///     Parse a host:port string into a ServerInfo instance.<br />
	///     Host can be an IPv4:Port, an IPv6:Port, or an HostName:Port
	/// </summary>
	/// <param name="url"></param>
	/// <param name="serverInfo"></param>
	/// <param name="defaultPort"></param>
	/// <returns>True on success, otherwise, false.</returns>
	public static bool TryParse(string url, out ServerInfo serverInfo, int defaultPort = default)
	{
		// Callers get a non-null instance with an empty host and the default port even when
		// parsing fails.
		serverInfo = new(string.Empty, defaultPort);
		if (url == null || string.IsNullOrWhiteSpace(url))
		{
			return false;
		}

		url = url.Trim();

		if (url.Contains("://"))
		{
			// Handle url[s]:// scheme by removing it
			url = url.Split("://")[1];
		}

		// Because Uri (Uniform Resource Identifier) cannot handle scheme-agnostic, we have to add a scheme.
		url = "ssh://" + url;
		try
		{
			var uri = new Uri(url, UriKind.Absolute);
			// Uri can accept an input such as ":80" with an empty host, which is rejected here.
			if (string.IsNullOrWhiteSpace(uri.Host))
			{
				return false;
			}

			var port = uri.Port == -1 ? defaultPort : uri.Port;
			serverInfo = new(uri.Host, port);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
