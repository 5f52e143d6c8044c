// Stand-in for the Rhino SDK (RhinoCommon).
using System.Reflection;
using Eto;
using Eto.Forms;

namespace Rhino.Runtime;

/// <summary>
/// One handler for every widget of <see cref="HostPlatform"/>: properties are stored, the calls a
/// shown form or dialog needs act on the command line, and all other calls do nothing.
/// </summary>
internal class HostHandler : DispatchProxy
{
    private readonly Dictionary<string, object?> _values = [];
    private Type _handlerType = null!;

    internal static object Create(Type handlerType)
    {
        var handler = DispatchProxy.Create(handlerType, typeof(HostHandler));
        ((HostHandler)handler)._handlerType = handlerType;
        return handler;
    }

    private T? Get<T>(string name) => _values.TryGetValue(name, out var value) ? (T?)value : default;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        var form = Get<Widget>("Widget") as Form;
        switch (name)
        {
            case "Show" when form != null:
                _values["Visible"] = true;
                RhinoApp.WriteLine($"{Get<string>("Title")}: {(Get<Control>("Content") as WebView)?.Url}");
                return null;
            case "Close" when form != null:
                if (_values.Remove("Visible"))
                    ((Window.ICallback)((ICallbackSource)form).Callback).OnClosed(form, EventArgs.Empty);
                return null;
            case "ShowDialog" when _handlerType == typeof(MessageBox.IHandler):
                RhinoApp.WriteLine($"{Get<string>("Caption")}: {Get<string>("Text")}");
                return DialogResult.Ok;
            case "ShowDialog":
                return AskFileName();
        }
        if (name.StartsWith("set_"))
            _values[name[4..]] = args![0];
        else if (name.StartsWith("get_") && _values.TryGetValue(name[4..], out var value))
            return value;
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void)
            ? Activator.CreateInstance(method.ReturnType)
            : null;
    }

    /// <summary>Enter keeps the suggested name in the current folder; Cancel or Esc cancels.</summary>
    private DialogResult AskFileName()
    {
        var suggested = Get<string>("FileName") ?? "";
        RhinoApp.WriteLine($"{Get<string>("Title")}: file name <{suggested}>");
        var line = HostUtils.CommandLineSource?.Invoke()?.Trim();
        if (line == null || line.Equals("Cancel", StringComparison.OrdinalIgnoreCase) || line.Equals("Esc", StringComparison.OrdinalIgnoreCase))
            return DialogResult.Cancel;
        _values["FileName"] = Path.GetFullPath(line.Length > 0 ? line : suggested);
        return DialogResult.Ok;
    }
}
