/*
 * String constants naming the kinds of monitoring; callers match these exact texts.
 */
namespace Application.Features.FMD.Models;

internal class FindMonitorKind
{
	public const string BATTERY = "Battery";
	public const string CELLULAR = " Cellular";
	public const string WIFI = "Wifi";
	public const string LOCATION = "Location";
}
