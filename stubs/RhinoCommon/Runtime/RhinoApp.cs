// Stand-in for the Rhino SDK (RhinoCommon).
using System.Collections.Concurrent;
using System.Reflection;

namespace Rhino;

public static class RhinoApp
{
    private static readonly object s_writeLock = new();
    private static readonly ConcurrentQueue<(Delegate Method, object[] Args)> s_uiCalls = new();
    private static volatile int s_uiThreadId;

    public static event EventHandler? Idle;

    public static bool InvokeRequired => Environment.CurrentManagedThreadId != s_uiThreadId;

    /// <summary>
    /// Writes to standard output, where RhinoCommon writes to Rhino's command history.
    /// </summary>
    public static void WriteLine(string message)
    {
        lock (s_writeLock)
            Console.Out.WriteLine(message);
    }

    public static void WriteLine(string format, object arg0) => WriteLine(string.Format(format, arg0));

    public static void InvokeOnUiThread(Delegate method, params object[] args) => s_uiCalls.Enqueue((method, args));

    internal static void SetUiThread() => s_uiThreadId = Environment.CurrentManagedThreadId;

    internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

    internal static int RunQueuedUiCalls()
    {
        var count = 0;
        for (var pending = s_uiCalls.Count; count < pending && s_uiCalls.TryDequeue(out var call); count++)
        {
            try
            {
                call.Method.DynamicInvoke(call.Args);
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
                WriteLine($"{error.GetType().Name}: {error.Message}");
            }
        }
        return count;
    }
}
