/*
 * Exposes the public methods of UrbanModelTools that carry McpToolAttribute as tools over a
 * WebSocket session. Each incoming message is parsed as JSON and routed by its "type". "ListTools"
 * answers with a JSON-Schema description of every discovered tool. "ToolCall" converts the named
 * arguments to the method's parameter types, then invokes the method on a new UrbanModelTools
 * built over the active Rhino document and UrbanModel.Instance, and replies with the result as
 * text. Tool discovery happens once and is shared by every connection, and each reply echoes the
 * request's requestId.
 */
using Rhino;
using PELSATIX.Urban.Core;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.RhinoPlugin.MCP_Bridge;

internal class McpBridgeBehavior : WebSocketBehavior
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Static and lazy, so reflection over UrbanModelTools runs on the first ListTools or ToolCall
    /// and the result is reused by all sessions; keys are the attribute names, compared
    /// case-sensitively.
    /// </summary>
    private static readonly Lazy<Dictionary<string, ToolMethod>> _toolMethods = new(DiscoverToolMethods);

    protected override void OnMessage(MessageEventArgs e)
    {
        try
        {
            // Disposed when OnMessage returns; the arguments element handed to HandleToolCall
            // stays valid only because that call finishes synchronously inside this scope.
            using var doc = JsonDocument.Parse(e.Data);
            var root = doc.RootElement;

            var type = root.TryGetProperty("type", out var typeProp) ? typeProp.GetString() : null;
            var requestId = root.TryGetProperty("requestId", out var reqIdProp) ? reqIdProp.GetString() : null;

            // A missing or unrecognised type gets no reply at all.
            switch (type)
            {
                case "ListTools":
                    HandleListTools(requestId);
                    break;

                case "ToolCall":
                    var toolName = root.TryGetProperty("tool", out var toolProp) ? toolProp.GetString() : null;
                    // An absent "arguments" property becomes null, which HandleToolCall treats as
                    // an empty object.
                    var arguments = root.TryGetProperty("arguments", out var argsProp) ? argsProp : (JsonElement?)null;
                    HandleToolCall(requestId, toolName, arguments);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Reached by malformed JSON or anything thrown outside HandleToolCall's own catch; the
            // reply carries a null requestId even if one was read.
            SendError(null, $"Bridge error: {ex.Message}");
        }
    }

    /// <summary>
    /// A parameter is listed as required only when it has no default value: for Foo(double width,
    /// int count = 3) the schema has width as number and count as integer, with required ["width"].
    /// </summary>
    private void HandleListTools(string requestId)
    {
        var tools = new JsonArray();

        foreach (var (name, method) in _toolMethods.Value)
        {
            var properties = new JsonObject();
            var required = new List<string>();

            foreach (var param in method.Parameters)
            {
                var paramName = param.Name!;
                properties[paramName] = BuildParameterSchema(param);

                if (!param.HasDefaultValue)
                    required.Add(paramName);
            }

            tools.Add(new JsonObject
            {
                ["name"] = name,
                ["description"] = method.Attribute.Description,
                ["inputSchema"] = new JsonObject
                {
                    ["type"] = "object",
                    ["properties"] = properties,
                    ["required"] = new JsonArray(required.Select(r => JsonValue.Create(r)).ToArray())
                }
            });
        }

        var response = new JsonObject
        {
            ["type"] = "ToolsList",
            ["requestId"] = requestId,
            ["tools"] = tools
        };
        Send(response.ToJsonString());
    }

    /// <summary>
    /// Checks run in order: tool name, known tool, active document, then each parameter; the first
    /// failure sends an error and stops.
    /// </summary>
    private void HandleToolCall(string requestId, string toolName, JsonElement? arguments)
    {
        if (string.IsNullOrEmpty(toolName))
        {
            SendError(requestId, "Tool name is required");
            return;
        }

        if (!_toolMethods.Value.TryGetValue(toolName, out var toolMethod))
        {
            SendError(requestId, $"Unknown tool: {toolName}");
            return;
        }

        try
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                SendError(requestId, "No active Rhino document");
                return;
            }

            var model = UrbanModel.Instance;
            // A new tools object per call over the document active right now, while the model
            // singleton is shared between calls.
            var tools = new UrbanModelTools(doc, model);

            var args = arguments ?? JsonDocument.Parse("{}").RootElement;
            var invokeArgs = new object[toolMethod.Parameters.Length];
            for (int i = 0; i < toolMethod.Parameters.Length; i++)
            {
                var param = toolMethod.Parameters[i];
                // Property names must match the C# parameter names exactly, since TryGetProperty
                // is case-sensitive; extra properties are ignored.
                if (args.TryGetProperty(param.Name!, out var argElement))
                {
                    invokeArgs[i] = ConvertParamValue(argElement, param.ParameterType);
                }
                else if (param.HasDefaultValue)
                {
                    invokeArgs[i] = param.DefaultValue!;
                }
                else
                {
                    // Only the first missing parameter is reported.
                    SendError(requestId, $"Missing required parameter: {param.Name}");
                    return;
                }
            }

            // Exceptions thrown by the tool come back wrapped in TargetInvocationException, so the
            // error text sent below is the inner (the tool's own) message.
            var result = toolMethod.Method.Invoke(tools, invokeArgs);
            // A void method or a null result is sent as empty text.
            var output = result?.ToString() ?? "";

            var response = new JsonObject
            {
                ["type"] = "ToolResult",
                ["requestId"] = requestId,
                ["content"] = new JsonArray(new JsonObject
                {
                    ["type"] = "text",
                    ["text"] = output
                })
            };
            Send(response.ToJsonString());
        }
        catch (Exception ex)
        {
            // Conversion failures such as a bad Guid string are not wrapped, so their own message
            // is used.
            SendError(requestId, $"Tool execution error: {(ex.InnerException ?? ex).Message}");
        }
    }



    /// <summary>
    /// Only public instance methods declared on UrbanModelTools itself are considered; if two share
    /// an attribute name, the later one enumerated replaces the earlier.
    /// </summary>
    private static Dictionary<string, ToolMethod> DiscoverToolMethods()
    {
        var methods = typeof(UrbanModelTools).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(m => m.GetCustomAttribute<McpToolAttribute>() != null);

        var dict = new Dictionary<string, ToolMethod>();
        foreach (var method in methods)
        {
            var attr = method.GetCustomAttribute<McpToolAttribute>()!;
            var parameters = method.GetParameters();
            dict[attr.Name] = new ToolMethod(method, attr, parameters);
        }
        return dict;
    }

    private static JsonNode BuildParameterSchema(ParameterInfo param)
    {
        var schema = BuildTypeSchema(param.ParameterType);

        // Inject enum values for known string parameters
        if (param.ParameterType == typeof(string) && string.Equals(param.Name, "useName", StringComparison.OrdinalIgnoreCase))
        {
            // The allowed values are read from the model's current uses each time tools are
            // listed, so the list follows changes to those uses.
            schema["enum"] = new JsonArray(UrbanModel.Instance.Uses.Select(u => JsonValue.Create(u.Name)).ToArray());
        }

        return schema;
    }

    /// <summary>
    /// Maps a CLR type to a JSON-Schema fragment, recursing for nested point and list types. A Guid
    /// is described as a plain string, and any type not matched falls through to string.
    /// </summary>
    private static JsonNode BuildTypeSchema(Type type)
    {
        if (type == typeof(double))
            return new JsonObject { ["type"] = "number" };
        if (type == typeof(int))
            return new JsonObject { ["type"] = "integer" };
        if (type == typeof(string))
            return new JsonObject { ["type"] = "string" };
        if (type == typeof(bool))
            return new JsonObject { ["type"] = "boolean" };
        if (type.IsEnum)
        {
            var names = Enum.GetNames(type);
            return new JsonObject
            {
                ["type"] = "string",
                ["enum"] = new JsonArray(names.Select(n => JsonValue.Create(n)).ToArray())
            };
        }
        if (type == typeof(Guid))
            return new JsonObject { ["type"] = "string" };

        if (type == typeof(Point2d))
            return new JsonObject
            {
                ["type"] = "object",
                ["properties"] = new JsonObject
                {
                    ["x"] = new JsonObject { ["type"] = "number" },
                    ["y"] = new JsonObject { ["type"] = "number" }
                },
                ["required"] = new JsonArray("x", "y")
            };

        // Describes {"points": [{"x":…, "y":…}, …]}, which is the shape ParseCurveCoordinates
        // reads.
        if (type == typeof(CurveCoordinates))
            return new JsonObject
            {
                ["type"] = "object",
                ["properties"] = new JsonObject
                {
                    ["points"] = new JsonObject
                    {
                        ["type"] = "array",
                        ["items"] = BuildTypeSchema(typeof(Point2d))
                    }
                },
                ["required"] = new JsonArray("points")
            };

        // For example, List<Point2d> becomes an array whose items are x/y objects.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var itemType = type.GetGenericArguments()[0];
            return new JsonObject
            {
                ["type"] = "array",
                ["items"] = BuildTypeSchema(itemType)
            };
        }

        return new JsonObject { ["type"] = "string" };
    }

    private static object? ConvertParamValue(JsonElement element, Type targetType)
    {
        // A JSON null yields null for any target type, before any type check.
        if (element.ValueKind == JsonValueKind.Null)
            return null;

        // GetDouble and GetInt32 throw when the element is not a number or, for int, does not fit,
        // e.g. 2.5.
        if (targetType == typeof(double))
            return element.GetDouble();
        if (targetType == typeof(int))
            return element.GetInt32();
        if (targetType == typeof(string))
            return element.GetString() ?? "";
        if (targetType == typeof(bool))
            return element.GetBoolean();
        if (targetType == typeof(Guid))
            return Guid.Parse(element.GetString()!);
        if (targetType == typeof(TransitType))
            return Enum.Parse<TransitType>(element.GetString()!, ignoreCase: true);

        if (targetType == typeof(Point2d))
            return ParsePoint2d(element);

        if (targetType == typeof(CurveCoordinates))
            return ParseCurveCoordinates(element);

        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>))
        {
            var itemType = targetType.GetGenericArguments()[0];
            // Builds a List of the declared item type through reflection so Invoke receives
            // exactly the type the method expects; each item is converted recursively.
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
            foreach (var item in element.EnumerateArray())
                list.Add(ConvertParamValue(item, itemType));
            return list;
        }

        throw new ArgumentException($"Cannot convert JSON element to {targetType.Name}");
    }

    /// <summary>
    /// Needs lowercase "x" and "y" properties; GetProperty throws if either is absent.
    /// </summary>
    private static Point2d ParsePoint2d(JsonElement element)
    {
        return new Point2d(
            element.GetProperty("x").GetDouble(),
            element.GetProperty("y").GetDouble()
        );
    }

    private static CurveCoordinates ParseCurveCoordinates(JsonElement element)
    {
        var points = new List<Point2d>();
        foreach (var pt in element.GetProperty("points").EnumerateArray())
            points.Add(ParsePoint2d(pt));

        return new CurveCoordinates(points);
    }

    /// <summary>
    /// The requestId may be null and is then written as JSON null.
    /// </summary>
    private void SendError(string requestId, string message)
    {
        var response = new JsonObject
        {
            ["type"] = "Error",
            ["requestId"] = requestId,
            ["error"] = message
        };
        Send(response.ToJsonString());
    }

    /// <summary>
    /// Caches the reflection data for a tool so each call reuses it rather than looking it up
    /// again.
    /// </summary>
    private record ToolMethod(MethodInfo Method, McpToolAttribute Attribute, ParameterInfo[] Parameters);
}
