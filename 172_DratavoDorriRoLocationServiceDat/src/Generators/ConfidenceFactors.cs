/*
 * Maps distances named in feet to confidence values, which fall as distance grows: 100 at zero, 5
 * at 320.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

public enum ConfidenceFactors
{
    Feet0 = 100,

    Feet8 = 99,

    Feet16 = 78,

    Feet24 = 59,

    Feet32 = 46,

    Feet40 = 38,

    Feet48 = 32,

    Feet56 = 28,

    Feet64 = 24,

    Feet72 = 22,

    Feet80 = 19,

    Feet96 = 16,

    Feet104 = 15,

    Feet112 = 14,

    Feet120 = 13,

    Feet320 = 5,
}
