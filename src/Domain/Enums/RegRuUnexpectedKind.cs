namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// Why a response could not be trusted to be Reg.ru's. The outbound request
/// cannot be recalled: Reg.ru may already have registered, or charged for, the
/// name while the answer was in transit.
/// </summary>
public enum RegRuUnexpectedKind
{
    NotApi = 1,

    TooLarge = 2,

    WrongHost = 3,

    UnexpectedStatus = 4,

    /// <summary>
    /// A purchase reply lacked what proves payment: the domain for a registration, or the bill for
    /// a transfer.
    /// </summary>
    NoProofOfPurchase = 5,

    UnreadableWhois = 6,

    UnreadableZone = 7,

    UnreadableDnssec = 8,

    DnssecInProgress = 9,

    /// <summary>
    /// Reg.ru refused the account, or gave it no grant for the requested
    /// operation, and no trusted proof of purchase was returned.
    /// </summary>
    AccessRefused = 10,

    /// <summary>Reg.ru's response confirmed that the request came from a disallowed IP.</summary>
    AddressNotAllowed = 11,

    /// <summary>Reg.ru answered successfully without the confirming read-back its spec requires.</summary>
    SettingsNotApplied = 12,

    UnreadableList = 13,

    UnreadableAnswer = 14,

    /// <summary>
    /// This differs from RegRuOutcome.NotPermitted, which is an outcome value and not a distrusted
    /// response.
    /// </summary>
    NotPermitted = 15,
}
