namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// What an operation accepted by Reg.ru resolved to. Reg.ru's rejections are a
/// fixed vocabulary of named errors, not free text, so each one carries its
/// meaning rather than leaving a layer above to parse a message.
/// </summary>
public enum RegRuOutcome
{
    /// <summary>
    /// Accepted means Reg.ru took the request. Each other member names one of its fixed rejections,
    /// so callers branch on values, not messages.
    /// </summary>
    Accepted = 1,

    NotFound = 2,

    DomainUnavailable = 3,

    InvalidName = 4,

    /// <summary>
    /// This differs from Rejected, which is kept for rejected_contacts returned by contact
    /// validation.
    /// </summary>
    ContactInvalid = 5,

    /// <summary>Contact validation returned rejected_contacts.</summary>
    Rejected = 6,

    /// <summary>The name already delegates to Reg.ru's own nameservers.</summary>
    UsesRegRuNameservers = 7,

    NotAllowed = 8,

    Declined = 9,

    /// <summary>At least one host or address is invalid; rejection is all-or-nothing.</summary>
    NameserversInvalid = 10,

    InsufficientFunds = 11,

    /// <summary>The submitted authorisation code is wrong or outdated.</summary>
    AuthCodeInvalid = 12,

    /// <summary>DNSSEC could not be changed for the name's current status.</summary>
    NotPermitted = 13,

    /// <summary>DNSSEC was not offered for the name's zone.</summary>
    TldNotOffered = 14,
}
