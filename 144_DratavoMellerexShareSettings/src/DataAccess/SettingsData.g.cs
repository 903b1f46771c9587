using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;


namespace Dratavo.Mellerex.Share.Settings.DataAccess
{
	/// <summary>
	/// Represents a value object from the database.
	/// </summary>
	[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
	public class SettingsData
	{
		public string Name
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}

	}
}
