namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// Whether a connection's test reached the account it names.
/// </summary>
public enum RegRuConnectionState
{
    Connected = 1,

    NotConfigured = 2,

    CredentialRefused = 3,

    /// <summary>
    /// This differs from CredentialRefused because the source address, not the credential, was
    /// refused.
    /// </summary>
    AddressNotAllowed = 4,

    Unreachable = 5,

    AccountNotPermitted = 6,
}
