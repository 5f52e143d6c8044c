/*
 * Kinds of transit corridor; ColorUtils gives Default the grey fallback.
 */
namespace PELSATIX.Urban.Core.Enums;

public enum TransitType
{
    Default,
    Sidewalk,
    Bike,
    Car,
    LocalStreet,
    ArterialStreet,
    LightRail
}
