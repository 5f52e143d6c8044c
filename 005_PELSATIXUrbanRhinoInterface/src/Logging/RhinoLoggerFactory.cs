/*
 * Registers a provider that gives each category a RhinoLogger, so that loggers from the factory
 * write to the Rhino command line.
 */
using Microsoft.Extensions.Logging;

namespace PELSATIX.Urban.RhinoInterface.Logging
{
    public static class RhinoLoggerFactoryExtensions{
        public static ILoggerFactory AddRhinoLog(this LoggerFactory factory)
        {
            factory.AddProvider(new RhinoLogProvider());
            return factory;
        }
    }

    internal class RhinoLogProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new RhinoLogger(categoryName);
        public void Dispose() { }
    }
}
