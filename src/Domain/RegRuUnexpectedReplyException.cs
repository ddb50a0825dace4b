using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>A registry call that was answered by something the plugin could not keep a reading of.</summary>
/// <remarks>
///     <para>
///         One type carries every cause; what holds the causes apart is what Kind says. A read never meets it: a read
///         answers RegRuRead.
///     </para>
/// </remarks>
public sealed class RegRuUnexpectedReplyException : Exception
{
    /// <summary>Creates the exception.</summary>
    /// <param name="kind">What the registry answered that could not be kept a reading of.</param>
    /// <param name="status">The HTTP status the registry answered with, where there was one.</param>
    public RegRuUnexpectedReplyException(RegRuUnexpectedKind kind, int? status = null)
        : base(Describe(kind, status))
    {
        // Kind and the message come from the same arguments, so they always agree.
        Kind = kind;
        Status = status;
    }

    /// <summary>What the registry answered that could not be kept a reading of.</summary>
    public RegRuUnexpectedKind Kind { get; }

    /// <summary>The HTTP status the registry answered with. Null when the answer was not HTTP at all.</summary>
    public int? Status { get; }

    /// <summary>
    /// This is called from the base constructor call, before Kind and Status are set, so it uses
    /// only its parameters.
    /// </summary>
    private static string Describe(RegRuUnexpectedKind kind, int? status)
    {
        // Every kind needs an arm here. A kind without one makes the constructor throw
        // ArgumentOutOfRangeException instead of this exception.
        string text = kind switch
        {
            RegRuUnexpectedKind.NotApi => "REG.RU answered something that is not its API.",
            RegRuUnexpectedKind.TooLarge => "REG.RU answered more than the plugin reads.",
            RegRuUnexpectedKind.WrongHost => "The answer did not come from the address of the API.",
            RegRuUnexpectedKind.UnexpectedStatus => "REG.RU answered a status that settles nothing for this call.",
            RegRuUnexpectedKind.NoProofOfPurchase => "REG.RU did not confirm the purchase.",
            RegRuUnexpectedKind.UnreadableWhois => "REG.RU gave no usable dates for the domain.",
            RegRuUnexpectedKind.UnreadableZone => "The DNS zone holds a record that could not be read, so it was not changed.",
            RegRuUnexpectedKind.UnreadableDnssec => "The domain lists a DNSSEC record that could not be read, so the set is not complete.",
            RegRuUnexpectedKind.DnssecInProgress => "The DNSSEC keys of the domain are being changed.",
            RegRuUnexpectedKind.AccessRefused => "REG.RU refused the login or the password of the account.",
            RegRuUnexpectedKind.AddressNotAllowed => "REG.RU refused the address the call came from.",
            RegRuUnexpectedKind.SettingsNotApplied => "REG.RU did not take the switches that came with the order.",
            RegRuUnexpectedKind.UnreadableList => "The domain list of REG.RU holds an entry that could not be read.",
            RegRuUnexpectedKind.UnreadableAnswer => "The answer of REG.RU lacks a part the plugin needs.",
            RegRuUnexpectedKind.NotPermitted => "REG.RU does not let the account use this call.",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The kind is not known."),
        };

        // The status follows the sentence. NotApi with 200 reads "REG.RU answered something that
        // is not its API. HTTP 200."
        return status is null ? text : $"{text} HTTP {status}.";
    }
}
