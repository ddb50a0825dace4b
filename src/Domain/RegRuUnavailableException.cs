using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>A REG.RU call that could not be answered at all, as opposed to one that was refused.</summary>
/// <remarks>
///     <para>
///         A read does not use this type; a read returns RegRuRead and names the fault in its Outcome.
///     </para>
/// </remarks>
public sealed class RegRuUnavailableException : Exception
{
    /// <summary>Creates the exception.</summary>
    /// <param name="kind">What went wrong.</param>
    /// <param name="status">The HTTP status the registry answered with, where there was one.</param>
    public RegRuUnavailableException(RegRuUnavailableKind kind, int? status = null)
        : base(Describe(kind, status))
    {
        Kind = kind;
        Status = status;
    }

    /// <summary>What went wrong.</summary>
    public RegRuUnavailableKind Kind { get; }

    /// <summary>The HTTP status the registry answered with. Null when it was never reached.</summary>
    public int? Status { get; }

    /// <summary>
    /// This runs inside the base constructor call. An unknown kind therefore throws
    /// ArgumentOutOfRangeException from the constructor, and no RegRuUnavailableException is made.
    /// </summary>
    private static string Describe(RegRuUnavailableKind kind, int? status)
    {
        string text = kind switch
        {
            RegRuUnavailableKind.RateLimited => "REG.RU limited the rate of the calls.",
            RegRuUnavailableKind.ServerError => "REG.RU failed to serve the call.",
            RegRuUnavailableKind.Timeout => "REG.RU did not answer in time.",
            RegRuUnavailableKind.Unreachable => "REG.RU could not be reached.",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The kind is not known."),
        };

        // The status follows the sentence. Timeout with 504 reads "REG.RU did not answer in time.
        // HTTP 504."
        return status is null ? text : $"{text} HTTP {status}.";
    }
}
