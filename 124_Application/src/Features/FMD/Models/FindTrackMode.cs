/*
 * String constants for track modes, with ALL grouping the three so a mode can be checked by
 * case-sensitive set membership.
 */
namespace Application.Features.FMD.Models;

public class FindTrackMode
{
    public const string LITE = "LiteTrack";
    public const string DEVICE = "DevTrack";
    public const string LS = "LSTrack";

    public static readonly HashSet<String> ALL = [
        DEVICE, LITE, LS
    ];
}
