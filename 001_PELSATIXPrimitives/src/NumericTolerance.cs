/*
 * Holds the default tolerance used by the double comparison extensions.
 */
namespace PELSATIX.Primitives;
public static class NumericTolerance
{
    public const double Default = 0.00001;
}
