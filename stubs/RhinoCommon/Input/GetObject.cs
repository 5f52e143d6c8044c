// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.Input.Custom;

public class GetObject
{
    private readonly List<CommandLineOption> _options = [];
    private readonly List<ObjRef> _objects = [];
    private string _prompt = "";
    private bool _preSelect = true;
    private GetResult _result = GetResult.Cancel;
    private CommandLineOption? _option;

    public ObjectType GeometryFilter { get; set; }
    /// <summary>
    /// SubObjectSelect and GroupSelect are only stored by this stub, while RhinoCommon applies them
    /// when objects are picked.
    /// </summary>
    public bool SubObjectSelect { get; set; }
    public bool GroupSelect { get; set; }
    public int ObjectCount => _objects.Count;

    public void SetCommandPrompt(string prompt) => _prompt = prompt;

    /// <summary>
    /// The second argument is ignored here, unlike RhinoCommon, which uses it to decide how
    /// unacceptable preselected objects are handled.
    /// </summary>
    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => _preSelect = enable;

    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
        AddOption(englishOptionName, listValues.ToArray(), listCurrentIndex, null);

    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => AddOption(englishName, null, -1, numberValue);

    public int AddOptionInteger(string englishName, ref OptionInteger intValue) => AddOption(englishName, null, -1, intValue);

    public int AddOptionEnumList<T>(string englishOptionName, T defaultValue) where T : struct, Enum =>
        AddOptionList(englishOptionName, Enum.GetNames<T>(), Array.IndexOf(Enum.GetValues<T>(), defaultValue));

    private int AddOption(string name, string[]? listValues, int listCurrentIndex, INumberOption? number)
    {
        _options.Add(new CommandLineOption(_options.Count + 1, name, listValues, listCurrentIndex, number));
        return _options.Count;
    }

    public GetResult Get() => Run(1, 1);

    public GetResult GetMultiple(int minimumNumber, int maximumNumber) => Run(minimumNumber, maximumNumber);

    public CommandLineOption? Option() => _option;

    public ObjRef Object(int index) => _objects[index];

    public ObjRef[] Objects() => [.. _objects];

    public Result CommandResult() => CommandLine.ToCommandResult(_result);

    private bool Accepts(RhinoObject obj) =>
        GeometryFilter == ObjectType.None || (GeometryFilter & obj.ObjectType) != 0
        || (obj.ObjectType == ObjectType.Extrusion && GeometryFilter.HasFlag(ObjectType.Brep));

    /// <summary>
    /// Unlike RhinoCommon, which picks in the viewports, this stub takes matching preselected
    /// objects or object ids typed on the command line, split by spaces or commas. An empty line
    /// ends picking, and a name=value line sets an option.
    /// </summary>
    private GetResult Run(int min, int max)
    {
        _objects.Clear();
        _option = null;
        var doc = RhinoDoc.ActiveDoc;
        if (_preSelect && doc is not null)
        {
            var preselected = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).ToList();
            if (preselected.Count > 0 && preselected.Count >= min && preselected.Count <= max)
            {
                _objects.AddRange(preselected.Select(o => new ObjRef(doc, o.Id)));
                return _result = GetResult.Object;
            }
        }

        var prompt = _options.Count == 0 ? _prompt : $"{_prompt} ( {string.Join("  ", _options.Select(o => $"{o.EnglishName}={o.Text}"))} )";
        while (true)
        {
            var line = CommandLine.Read(prompt);
            if (line is null)
                return _result = GetResult.Cancel;
            if (line.Length == 0)
                return _result = _objects.Count > 0 && _objects.Count >= min ? GetResult.Object : GetResult.Nothing;

            var equals = line.IndexOf('=');
            if (equals >= 0)
            {
                var option = _options.FirstOrDefault(o => o.EnglishName.Equals(line[..equals].Trim(), StringComparison.OrdinalIgnoreCase));
                var error = option is null ? $"Unknown option: {line}" : option.TrySet(line[(equals + 1)..].Trim());
                if (error is null)
                {
                    _option = option;
                    return _result = GetResult.Option;
                }
                RhinoApp.WriteLine(error);
                continue;
            }

            var ids = line.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries)
                .Select(t => Guid.TryParse(t, out var id) ? id : (Guid?)null).ToList();
            var rejected = ids.FirstOrDefault(id => id is not null && (doc?.Objects.FindId(id.Value) is not { } obj || !Accepts(obj)));
            var picks = ids.OfType<Guid>().Distinct().Where(id => _objects.All(o => o.ObjectId != id)).ToList();
            if (ids.Contains(null))
                RhinoApp.WriteLine($"Unknown option: {line}");
            else if (rejected is not null)
                RhinoApp.WriteLine($"{rejected} is not a selectable object.");
            else if (_objects.Count + picks.Count > max)
                RhinoApp.WriteLine($"Select at most {max} object(s).");
            else
            {
                _objects.AddRange(picks.Select(id => new ObjRef(doc!, id)));
                if (_objects.Count == max)
                    return _result = GetResult.Object;
            }
        }
    }
}
