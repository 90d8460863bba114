namespace Quartz.HttpApiContract;

/// <summary>Server-side tweaks for the <c>Sse</c> transport.</summary>
public record HttpApiServerTransportOptionsSse
{
    /// <summary>
    /// Keepalive period of the SSE stream, see <see cref="HttpApiClientSseTransportOptions.StreamConnectionDiagnosticPeriod"/>.
    /// <see langword="null"/> keeps the default.
    /// </summary>
    public TimeSpan? StreamConnectionDiagnosticPeriod { get; init; }
}
