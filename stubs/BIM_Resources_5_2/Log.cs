// Stand-in for the maker's logging library: writes to the trace listeners.
using System.Diagnostics;

namespace BradeLia.Logging;

public class Log
{
    public static Log Instance { get; } = new();

    public void Error(string message) => Trace.TraceError(message);
}
