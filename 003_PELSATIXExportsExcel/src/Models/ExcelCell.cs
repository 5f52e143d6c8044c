/*
 * Cell value whose content is fixed once built, created only through static factories that check
 * their input and wrap it in one of the ExcelCellContent cases. The style stays separately
 * replaceable.
 */
namespace PELSATIX.Exports.Excel.Models;

public sealed record ExcelCell
{
    /// <summary>
    /// Private, so every cell passes through a factory check. Content cannot change after
    /// construction, while Style can.
    /// </summary>
    private ExcelCell(ExcelCellContent content, ExcelCellStyle? style = null)
    {
        ArgumentNullException.ThrowIfNull(content);

        Content = content;
        Style = style;
    }

    public ExcelCellContent Content { get; private set; }

    public ExcelCellStyle? Style { get; set; }

    public static ExcelCell Blank(ExcelCellStyle? style = null) =>
        new(new ExcelCellContent.Blank(), style);

    public static ExcelCell From(object data, ExcelCellStyle? style = null)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Only string, the built-in integer and floating types, decimal, bool, DateTime and
        // TimeSpan pass, so a DateTimeOffset or any other object throws here.
        if (!IsSupportedScalar(data))
        {
            throw new ArgumentException($"Values of type {data.GetType().FullName} are not supported.", nameof(data));
        }

        return new ExcelCell(new ExcelCellContent.Value(data), style);
    }

    public static ExcelCell FormulaA1(string expression, ExcelCellStyle? style = null) =>
        Formula(expression, ExcelFormulaNotation.A1, style);

    public static ExcelCell FormulaR1C1(string expression, ExcelCellStyle? style = null) =>
        Formula(expression, ExcelFormulaNotation.R1C1, style);

    /// <summary>
    /// The copy starts with the same Content and Style, and assigning a new Style to it leaves the
    /// original cell's Style property unchanged.
    /// </summary>
    internal ExcelCell Copy() => new(Content, Style);

    private static ExcelCell Formula(
        string expression,
        ExcelFormulaNotation notation,
        ExcelCellStyle? style)
    {
        // Only null, empty or whitespace text is rejected, and the expression is not parsed or
        // checked against its notation.
        if (string.IsNullOrWhiteSpace(expression))
        {
            throw new ArgumentException("A formula expression cannot be null or whitespace.", nameof(expression));
        }

        return new ExcelCell(new ExcelCellContent.Formula(expression, notation), style);
    }

    private static bool IsSupportedScalar(object data) =>
        data is string or sbyte or byte or short or ushort or int or uint or long or ulong
        or float or double or decimal or bool or DateTime or TimeSpan;
}
