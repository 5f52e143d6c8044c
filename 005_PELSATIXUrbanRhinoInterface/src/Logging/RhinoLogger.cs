/*
 * Implements ILogger by writing each message at Information level or above to the Rhino command
 * line, tagged with a level label and the category name.
 */
using Microsoft.Extensions.Logging;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Logging
{
  internal class RhinoLogger : ILogger
  {
    string _categoryName;
    public RhinoLogger(string categoryName)
    {
      _categoryName = categoryName;
    }
    public IDisposable BeginScope<TState>(TState state) => null;
    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
      if (!IsEnabled(logLevel)) return;

      // Trace and Debug never reach this point; Warning maps to [Warn], Error and Critical to
      // [Error], and Information to [Info].
      var level = logLevel switch
      {
        LogLevel.Warning => "[Warn]",
        LogLevel.Error or LogLevel.Critical => "[Error]",
        _ => "[Info]"
      };

      var message = formatter(state, exception);
      // For an exception, only its Message is appended, without the stack trace.
      RhinoApp.WriteLine(exception == null ? $"{level} {_categoryName}: {message}" : $"{level} {_categoryName}: {message} — {exception.Message}");
    }
  }


}
