using Microsoft.CodeAnalysis;

namespace Quartz.Analyzers;

/// <summary>
/// A place to intercept, reduced to what a generator needs: the version and data the attribute takes,
/// the file and position calls are ordered by, and a readable location written beside the attribute.
/// </summary>
internal sealed record InterceptedCall(int Version, string Data, string FilePath, int Position, string DisplayLocation);
