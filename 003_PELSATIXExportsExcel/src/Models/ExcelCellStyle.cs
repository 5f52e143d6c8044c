/*
 * Style in which every property is optional and null means "not set", so styles can be layered and
 * a later style overrides only what it sets.
 */
namespace PELSATIX.Exports.Excel.Models;

public sealed record ExcelCellStyle(
    bool? Bold = null,
    double? FontSize = null,
    System.Drawing.Color? FontColor = null,
    System.Drawing.Color? FillColor = null,
    string? NumberFormat = null,
    ExcelHorizontalAlignment? HorizontalAlignment = null,
    ExcelVerticalAlignment? VerticalAlignment = null,
    bool? WrapText = null)
{
    /// <summary>
    /// Each non-null incoming property wins, so {Bold=true, FontSize=10} merged with {FontSize=12}
    /// gives Bold=true and FontSize=12.
    /// </summary>
    public ExcelCellStyle Merge(ExcelCellStyle? incoming)
    {
        if (incoming is null)
        {
            return this;
        }

        return new ExcelCellStyle(
            incoming.Bold ?? Bold,
            incoming.FontSize ?? FontSize,
            incoming.FontColor ?? FontColor,
            incoming.FillColor ?? FillColor,
            incoming.NumberFormat ?? NumberFormat,
            incoming.HorizontalAlignment ?? HorizontalAlignment,
            incoming.VerticalAlignment ?? VerticalAlignment,
            incoming.WrapText ?? WrapText);
    }

    /// <summary>
    /// Folds left to right and skips null entries. A null existing style takes the first non-null
    /// incoming style as it is, and all-null input returns existing, even if that is null.
    /// </summary>
    internal static ExcelCellStyle? Merge(
        ExcelCellStyle? existing,
        params ExcelCellStyle?[] incomingStyles)
    {
        ExcelCellStyle? merged = existing;
        foreach (var incomingStyle in incomingStyles)
        {
            if (incomingStyle is not null)
            {
                merged = merged?.Merge(incomingStyle) ?? incomingStyle;
            }
        }

        return merged;
    }
}
