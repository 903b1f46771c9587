namespace Dratavo.DorriRo.Framework.Core
{
	using System.ComponentModel;

	/// <summary>
	/// Represents the server authentication mode to use when connecting to the server.
	/// </summary>
	public enum ServerAuthenticationMode
	{
		/// <summary>
		/// Windows authentication mode.
		/// </summary>
		[Description("Windows authentication mode.")]
		Windows = 0,
		
		/// <summary>
		/// SQL Server user name and password pairs.
		/// </summary>
		[Description("SQL Server user name and password pairs.")]
		SqlServer = 1
	}
}
