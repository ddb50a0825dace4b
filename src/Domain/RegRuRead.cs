using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>What the registry said about a read. What the caller does depends on which Outcome this is.</summary>
/// <param name="Outcome">The read was answered, or it was refused in a way that still has a meaning.</param>
/// <param name="Value">The answer. Set only when <paramref name="Outcome" /> is accepted.</param>
/// <typeparam name="T">What was read.</typeparam>
public sealed record RegRuRead<T>(RegRuOutcome Outcome, T? Value) where T : class
{
    /// <summary>The read succeeded; <paramref name="value" /> is its answer.</summary>
    /// <param name="value">The answer.</param>
    public static RegRuRead<T> Found(T value)
    {
        // Found is the only way shown to set Value, and it always marks the read accepted.
        return new RegRuRead<T>(RegRuOutcome.Accepted, value);
    }

    /// <summary>The registry refused the read in a way that settles it.</summary>
    /// <param name="outcome">How it refused.</param>
    public static RegRuRead<T> Refused(RegRuOutcome outcome)
    {
        // Value is always null here, so a caller checks Outcome before it reads Value.
        return new RegRuRead<T>(outcome, null);
    }
}
