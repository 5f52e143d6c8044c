// Stand-in for the Rhino SDK (RhinoCommon).
using System.Globalization;
using System.Numerics;

namespace Rhino.Input.Custom;

internal interface INumberOption
{
    string Text { get; }
    string? TrySet(string text);
}

/// <summary>A number option: the typed value must parse with the given styles and lie within the limits.</summary>
public abstract class NumberOption<T> : INumberOption where T : struct, INumber<T>
{
    private readonly T _lowerLimit;
    private readonly T _upperLimit;
    private readonly NumberStyles _styles;
    private readonly string _invalidText;

    private protected NumberOption(T initialValue, T lowerLimit, T upperLimit, NumberStyles styles, string invalidText)
    {
        CurrentValue = initialValue;
        _lowerLimit = lowerLimit;
        _upperLimit = upperLimit;
        _styles = styles;
        _invalidText = invalidText;
    }

    public T CurrentValue { get; set; }

    string INumberOption.Text => CurrentValue.ToString(null, CultureInfo.InvariantCulture);

    string? INumberOption.TrySet(string text)
    {
        if (!T.TryParse(text, _styles, CultureInfo.InvariantCulture, out var value))
            return _invalidText;
        // NaN fails both comparisons and is refused.
        if (!(value >= _lowerLimit && value <= _upperLimit))
            return FormattableString.Invariant($"Number must be between {_lowerLimit} and {_upperLimit}.");
        CurrentValue = value;
        return null;
    }
}

public class OptionDouble(double initialValue, double lowerLimit, double upperLimit)
    : NumberOption<double>(initialValue, lowerLimit, upperLimit, NumberStyles.Float, "Invalid number.");

public class OptionInteger(int initialValue, int lowerLimit, int upperLimit)
    : NumberOption<int>(initialValue, lowerLimit, upperLimit, NumberStyles.Integer, "Invalid integer.");

public class CommandLineOption
{
    private readonly string[]? _listValues;
    private readonly INumberOption? _number;

    internal CommandLineOption(int index, string englishName, string[]? listValues, int listCurrentIndex, INumberOption? number)
    {
        Index = index;
        EnglishName = englishName;
        _listValues = listValues;
        CurrentListOptionIndex = listCurrentIndex;
        _number = number;
    }

    public int Index { get; }
    public int CurrentListOptionIndex { get; private set; }

    /// <summary>
    /// EnglishName is internal here, while RhinoCommon's CommandLineOption exposes it publicly.
    /// </summary>
    internal string EnglishName { get; }
    internal string Text => _listValues?[CurrentListOptionIndex] ?? _number!.Text;

    internal string? TrySet(string text)
    {
        if (_listValues is null)
            return _number!.TrySet(text);
        var index = Array.FindIndex(_listValues, v => v.Equals(text, StringComparison.OrdinalIgnoreCase));
        if (index < 0 && !(int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < _listValues.Length))
            return $"Invalid {EnglishName} value: {text}";
        CurrentListOptionIndex = index;
        return null;
    }
}
