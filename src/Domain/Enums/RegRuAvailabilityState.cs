namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>Every answer Reg.ru gives about a domain name's availability.</summary>
public enum RegRuAvailabilityState
{
    /// <summary>
    /// No member is 0, so a default value is none of Reg.ru's answers.
    /// </summary>
    Available = 1,

    Registered = 2,

    InvalidName = 3,

    Premium = 4,

    Unavailable = 5,

    Reserved = 6,

    TldNotSupported = 7,
}
