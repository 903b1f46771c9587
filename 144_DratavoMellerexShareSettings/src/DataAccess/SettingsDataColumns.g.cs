using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;


namespace Dratavo.Mellerex.Share.Settings.DataAccess
{
	[Flags]
	[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
	public enum SettingsDataColumns : long
	{
		/// <summary>Represents all columns of the entire table/view.</summary>
		All = -1,
		/// <summary>Represents none of the columns of the entire table/view.</summary>
		None = 0,
		Name = 1 << 0,
		Value = 1 << 1,
	}
}
