using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Quartz.Diagnostics;

/// <summary>
/// The process-wide logger factory the scheduler's components log through; none is set until the host sets one.
/// </summary>
public sealed class LogProviderLoggerFactory
{
    public static ILoggerFactory Instance { get; set; } = NullLoggerFactory.Instance;
}
