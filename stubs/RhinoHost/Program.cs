// Stands in for the Rhino application: one untitled document, the plug-in loaded from its assembly,
// and a command line read from standard input. The main thread runs one typed command or one batch
// of InvokeOnUiThread calls at a time, then raises Idle.
using System.Collections.Concurrent;
using System.Globalization;
using PELSATIX.Urban.RhinoPlugin;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.In.ReadLine() is { } line)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();
HostUtils.CommandLineSource = () => lines.TryTake(out var line, Timeout.Infinite) ? line : null;

var doc = HostUtils.CreateDocument();
HostUtils.SetActiveDoc(doc);
EtoHost.Initialize();

var types = typeof(Urban_RhinoPlugin).Assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn))))!;
var commands = types.Where(t => t.IsSubclassOf(typeof(Command)))
    .Select(t => (Command)Activator.CreateInstance(t)!)
    .ToDictionary(c => c.EnglishName, StringComparer.OrdinalIgnoreCase);
if (HostUtils.LoadPlugIn(plugIn, out var errorMessage) != LoadReturnCode.Success)
    RhinoApp.WriteLine($"Plug-in failed to load: {errorMessage}");

while (true)
{
    if (HostUtils.RunQueuedUiCalls() > 0)
    {
        HostUtils.RaiseIdle();
        continue;
    }
    if (!lines.TryTake(out var line, 20))
    {
        if (lines.IsCompleted)
            break;
        continue;
    }
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (words.Length == 0)
        continue;
    if (words[0].Equals("Exit", StringComparison.OrdinalIgnoreCase))
        break;
    try
    {
        if (commands.TryGetValue(words[0], out var command))
            HostUtils.RunCommand(command, doc);
        else
            RunHostCommand(words[0], words[1..]);
    }
    catch (Exception ex)
    {
        RhinoApp.WriteLine($"{ex.GetType().Name}: {ex.Message}");
    }
    HostUtils.RaiseIdle();
}

EtoHost.CloseForms();
HostUtils.ShutdownPlugIn(plugIn);

void RunHostCommand(string name, string[] args)
{
    var selected = doc.Objects.GetSelectedObjects(false, false).ToList();
    switch (name.ToLowerInvariant())
    {
        // Unlike Rhino's interactive commands, these take all their input on the same line.
        // Polyline takes two or more x,y[,z] points, ExtrudeCrv takes one height for each selected
        // closed curve, SelID takes object ids, and Move takes one x,y[,z] offset for the
        // selection.
        case "polyline" when args.Length >= 2:
            RhinoApp.WriteLine(doc.Objects.AddCurve(new PolylineCurve(args.Select(ParsePoint)), new ObjectAttributes()).ToString());
            break;
        case "extrudecrv" when args.Length == 1:
            var height = double.Parse(args[0], CultureInfo.InvariantCulture);
            foreach (var obj in selected)
            {
                if (obj.Geometry is Curve { IsClosed: true } curve)
                    RhinoApp.WriteLine(doc.Objects.AddExtrusion(Extrusion.Create(curve, height, true), new ObjectAttributes()).ToString());
            }
            break;
        case "selid" when args.Length > 0:
            foreach (var id in args)
            {
                if (!doc.Objects.Select(Guid.Parse(id), true))
                    RhinoApp.WriteLine($"No object {id}");
            }
            break;
        case "selnone":
            doc.Objects.UnselectAll();
            break;
        case "delete":
            foreach (var obj in selected)
                doc.Objects.Delete(obj.Id, true);
            break;
        case "move" when args.Length == 1:
            var offset = ParsePoint(args[0]);
            foreach (var obj in selected)
            {
                var geometry = obj.Geometry.Duplicate();
                geometry.Transform(Transform.Translation(offset.X, offset.Y, offset.Z));
                // A moved extrusion is stored back as a brep, whereas Rhino's Move keeps an
                // extrusion object as an extrusion.
                _ = geometry switch
                {
                    Curve curve => doc.Objects.Replace(obj.Id, curve),
                    Brep brep => doc.Objects.Replace(obj.Id, brep),
                    _ => doc.Objects.Replace(obj.Id, ((Extrusion)geometry).ToBrep()),
                };
            }
            break;
        case "list":
            foreach (var obj in doc.Objects)
                RhinoApp.WriteLine($"{obj.Id} {obj.ObjectType} {doc.Layers[obj.Attributes.LayerIndex].FullPath}");
            break;
        default:
            RhinoApp.WriteLine($"Unknown command or arguments: {string.Join(' ', args.Prepend(name))}");
            break;
    }
}

static Point3d ParsePoint(string text)
{
    var c = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
}
