// Stand-in for the Rhino SDK (RhinoCommon).
using System.Globalization;

namespace Rhino.Input.Custom;

internal interface INumberOption
{
    string Text { get; }
    string? TrySet(string text);
}

public class OptionDouble : INumberOption
{
    private readonly double _lowerLimit;
    private readonly double _upperLimit;

    public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
    {
        CurrentValue = initialValue;
        _lowerLimit = lowerLimit;
        _upperLimit = upperLimit;
    }

    public double CurrentValue { get; set; }

    string INumberOption.Text => CurrentValue.ToString(CultureInfo.InvariantCulture);

    string? INumberOption.TrySet(string text)
    {
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return "Invalid number.";
        if (!(value >= _lowerLimit && value <= _upperLimit))
            return FormattableString.Invariant($"Number must be between {_lowerLimit} and {_upperLimit}.");
        CurrentValue = value;
        return null;
    }
}

public class OptionInteger : INumberOption
{
    private readonly int _lowerLimit;
    private readonly int _upperLimit;

    public OptionInteger(int initialValue, int lowerLimit, int upperLimit)
    {
        CurrentValue = initialValue;
        _lowerLimit = lowerLimit;
        _upperLimit = upperLimit;
    }

    public int CurrentValue { get; set; }

    string INumberOption.Text => CurrentValue.ToString(CultureInfo.InvariantCulture);

    string? INumberOption.TrySet(string text)
    {
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            return "Invalid integer.";
        if (value < _lowerLimit || value > _upperLimit)
            return FormattableString.Invariant($"Number must be between {_lowerLimit} and {_upperLimit}.");
        CurrentValue = value;
        return null;
    }
}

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
