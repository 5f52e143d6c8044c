/*
 * Parses a name into TransitType, ignoring case. It throws for null or whitespace, and for unknown
 * names with a message listing every valid name. Numeric strings also parse.
 */
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.Core.Extensions;

public static class StringExtensions
{
    public static TransitType ParseToTransitType(this string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        if (Enum.TryParse(typeof(TransitType), name, ignoreCase: true, out var result) == true)
            return (TransitType)result;

        var validNames = string.Join(", ", Enum.GetNames<TransitType>());
        throw new ArgumentException($"Unknown transit type '{name}'. Valid types: {validNames}.");
    }
}
