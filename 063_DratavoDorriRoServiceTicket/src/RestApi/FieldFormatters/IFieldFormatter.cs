using System;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.FieldFormatters
{
	/// <summary>
	/// Provides methods for formatting fields.
	/// </summary>
	public interface IFieldFormatter
	{
		/// <summary>
		/// Gets the format provider.
		/// </summary>
		IFormatProvider FormatProvider { get; }

		/// <summary>
		/// Formats the field value.
		/// </summary>
		/// <param name="value">Object to format.</param>
		/// <returns>Formatted string.</returns>
		string Format(object value);

		/// <summary>
		/// Formats the field value.
		/// </summary>
		/// <param name="value">Object to format.</param>
		/// <param name="timeZoneOffset">Time zone offset.</param>
		/// <returns>Formatted string.</returns>
		string Format(object value, int timeZoneOffset);
	}
}
