/*
 * Decides whether a coordinate lies inside any area of a geofence by even-odd ray casting. The
 * geofence is a list of areas, each a list of rings of [longitude, latitude] points, and only the
 * first ring of each area is tested.
 */
using Domain.ValueObjects;

namespace Application.Features.FMD.Helpers;

internal static class HomeLocator
{
	internal static bool? IsHome(double[][][][]? geofence, Coordinate location)
	{
		// Null means unknown: there is no geofence, it has no areas, or there is no location.
		if (geofence is null || geofence.Length == 0 || location is null)
		{
			return null;
		}

		foreach (var area in geofence)
		{
			if (area[0].Length == 0)
			{
				continue;
			}

			if (IsDeviceInsideFloor(location, area[0]))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsDeviceInsideFloor(Coordinate location, double[][] floor)
	{
		var longitude = location.Longitude;
		var latitude = location.Latitude;
		var intersectedCount = 0; var length = floor.Length;
		var j = length - 1;
		// Each edge runs from point j to point i, starting with the closing edge from the last
		// point to the first.
		for (var i = 0; i < length; i++)
		{
			var x = floor[i][0]; var y = floor[i][1];
			var bx = floor[j][0]; var by = floor[j][1];
			var epsilon = 1e-10;
			// Counts the edges crossed by a ray heading toward larger longitude; the straddle test
			// runs first, so the division is reached only for edges whose ends lie on opposite
			// sides of the latitude.
			if (y > latitude != by > latitude && longitude < (bx - x) * (latitude - y) / (by - y + epsilon) + x)
			{
				intersectedCount++;
			}
			j = i;
		}
		// For example, take the square (0,0),(10,0),(10,10),(0,10) and the point (5,5): only the
		// edge at longitude 10 is crossed, the count of 1 is odd, so the point is inside.
		return intersectedCount % 2 == 1;
	}
}
