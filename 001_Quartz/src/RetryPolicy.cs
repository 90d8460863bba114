/*
 * Describes how a failed firing is retried, and converts that description to and from
 * semicolon-separated text. A policy is either computed, with an initial delay multiplied by a
 * factor for each further attempt, or a list of explicit delays whose count sets the number of
 * attempts. ToStoredString picks the text form from those fields. TryParse reads each form back
 * through the same factory methods, with TryAttempts and TryDelay reporting the first invalid
 * part. Delays are written in the invariant constant format, which TryDelay reads back.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Quartz;

/// <summary>
/// How often and after which delays a failed firing is tried again. Stored as text:
/// <c>fixed;attempts;delay</c>, <c>exp;attempts;initial delay;factor</c> or <c>list;delay;delay…</c>.
/// </summary>
public sealed class RetryPolicy
{
    private RetryPolicy(int maxAttempts, TimeSpan initialDelay, double backoffFactor, ImmutableArray<TimeSpan> delays)
    {
        MaxAttempts = maxAttempts;
        InitialDelay = initialDelay;
        BackoffFactor = backoffFactor;
        Delays = delays;
    }

    public int MaxAttempts { get; }

    public TimeSpan InitialDelay { get; }

    /// <summary>
    /// Each delay is the one before times this; 1 for a fixed delay.
    /// </summary>
    public double BackoffFactor { get; }

    /// <summary>
    /// The delay before each retry in turn, when they are listed; empty otherwise.
    /// </summary>
    public ImmutableArray<TimeSpan> Delays { get; }

    public static RetryPolicy Fixed(int maxAttempts, TimeSpan delay) => new(maxAttempts, delay, 1, []);

    public static RetryPolicy Exponential(int maxAttempts, TimeSpan initialDelay, double factor)
        => new(maxAttempts, initialDelay, factor, []);

    public static RetryPolicy FromDelays(IEnumerable<TimeSpan> delays)
    {
        var list = delays.ToImmutableArray();
        // MaxAttempts is the number of listed delays, so an empty list gives zero attempts and a
        // zero InitialDelay.
        return new RetryPolicy(list.Length, list.FirstOrDefault(), 1, list);
    }

    /// <summary>
    /// The delay before retry <paramref name="attempt"/>, counted from 1.
    /// </summary>
    public TimeSpan DelayBefore(int attempt)
        => Delays.IsEmpty ? InitialDelay * Math.Pow(BackoffFactor, attempt - 1) : Delays[attempt - 1];

    public string ToStoredString()
    {
        if (!Delays.IsEmpty)
        {
            return "list;" + string.Join(';', Delays.Select(Format));
        }
        // A factor of exactly 1 is written as fixed, so a policy made by Exponential with factor 1
        // reads back as a fixed one.
        return BackoffFactor == 1
            ? string.Create(CultureInfo.InvariantCulture, $"fixed;{MaxAttempts};{Format(InitialDelay)}")
            : string.Create(CultureInfo.InvariantCulture, $"exp;{MaxAttempts};{Format(InitialDelay)};{BackoffFactor}");
    }

    public override string ToString() => ToStoredString();

    /// <summary>
    /// Reads the stored text; <paramref name="error"/> says what is wrong with text that is not a policy.
    /// </summary>
    public static bool TryParse(string text, [NotNullWhen(true)] out RetryPolicy? policy, [NotNullWhen(false)] out string? error)
    {
        policy = null;
        var parts = text.Split(';', StringSplitOptions.TrimEntries);
        // Split always yields at least one part, so parts[0] exists. The tag matches in any case,
        // and a known tag with the wrong number of parts falls through to default.
        switch (parts[0].ToLowerInvariant())
        {
            case "fixed" when parts.Length == 3:
                // Short-circuiting leaves error holding the message of the first part that failed,
                // and TryDelay is not called when the attempts part fails.
                if (TryAttempts(parts[1], out var attempts, out error) && TryDelay(parts[2], out var delay, out error))
                {
                    policy = Fixed(attempts, delay);
                }
                break;
            case "exp" when parts.Length == 4:
                if (TryAttempts(parts[1], out attempts, out error) && TryDelay(parts[2], out delay, out error))
                {
                    // Written as !(factor >= 1) so that NaN, which fails every comparison, is
                    // rejected as well as factors below 1.
                    if (!double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var factor) || !(factor >= 1))
                    {
                        error = $"'{parts[3]}' is not a factor of 1 or more.";
                        break;
                    }
                    policy = Exponential(attempts, delay, factor);
                }
                break;
            case "list" when parts.Length >= 2:
                var delays = new List<TimeSpan>();
                // The out parameter must be assigned before the loop, since the language does not
                // know the loop runs. Each TryDelay call then overwrites it.
                error = null;
                foreach (var part in parts.Skip(1))
                {
                    // A trailing semicolon, as in list;00:00:05;, gives an empty last part that
                    // fails here and rejects the whole text.
                    if (!TryDelay(part, out delay, out error))
                    {
                        break;
                    }
                    delays.Add(delay);
                }
                if (error is null)
                {
                    policy = FromDelays(delays);
                }
                break;
            default:
                error = $"'{text}' is none of fixed;attempts;delay, exp;attempts;initial delay;factor or list;delay;delay….";
                break;
        }
        return policy is not null;
    }

    private static bool TryAttempts(string text, out int attempts, [NotNullWhen(false)] out string? error)
    {
        // NumberStyles.None accepts digits only, so a sign or group separator fails, and zero
        // fails the check after it.
        error = int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out attempts) && attempts > 0
            ? null
            : $"'{text}' is not a number of attempts of 1 or more.";
        return error is null;
    }

    private static bool TryDelay(string text, out TimeSpan delay, [NotNullWhen(false)] out string? error)
    {
        // Negative delays are refused.
        error = TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out delay) && delay >= TimeSpan.Zero
            ? null
            : $"'{text}' is not a delay; write hh:mm:ss.";
        return error is null;
    }

    private static string Format(TimeSpan delay) => delay.ToString("c", CultureInfo.InvariantCulture);
}
