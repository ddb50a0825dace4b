namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>A domain account's lifecycle state, parsed from its one-letter code.</summary>
public enum RegRuServiceState
{
    /// <summary>
    /// Inactive through Transferred match the codes N, A, S, D and O in RegRuMembers.
    /// </summary>
    Inactive = 1,

    Active = 2,

    Suspended = 3,

    Deleted = 4,

    Transferred = 5,

    /// <summary>A code outside the documented vocabulary, kept rather than guessed.</summary>
    Unknown = 6,
}
