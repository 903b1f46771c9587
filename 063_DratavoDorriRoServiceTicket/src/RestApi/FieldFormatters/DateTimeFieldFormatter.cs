using System;
using System.Globalization;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.FieldFormatters
{
	/// <summary>
	/// Formats UTC date and time values of a snapshot, shifted by the viewer's time zone offset in minutes.
	/// </summary>
	public class DateTimeFieldFormatter : IFieldFormatter
	{
		public IFormatProvider FormatProvider => CultureInfo.InvariantCulture;

		public string Format(object value) => Format(value, 0);

		public string Format(object value, int timeZoneOffset)
		{
			// Values that are no date are shown as they are.
			return value switch
			{
				DateTime date => date.AddMinutes(timeZoneOffset).ToString("yyyy-MM-dd HH:mm:ss", FormatProvider),
				DateTimeOffset date => date.UtcDateTime.AddMinutes(timeZoneOffset).ToString("yyyy-MM-dd HH:mm:ss", FormatProvider),
				null => null,
				_ => Convert.ToString(value, FormatProvider),
			};
		}
	}
}
