using Microsoft.Extensions.Logging;

namespace Quartz.Diagnostics;

/// <summary>
/// Loggers from the process-wide <see cref="LogProviderLoggerFactory"/>.
/// </summary>
public static class LogProvider
{
    public static ILogger<T> CreateLogger<T>() => LogProviderLoggerFactory.Instance.CreateLogger<T>();
}
