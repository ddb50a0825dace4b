/*
 * Declares the domain-administration calls of the REG.RU API abstraction. Each takes a
 * RegRuConnection and a CancellationToken, and all except the contact update and the listing also
 * take a RegRuDomainName. Changes return a RegRuOutcome. The nameserver and DNSSEC reads wrap
 * their value together with an outcome in a RegRuRead, while the contact, transfer-state and
 * single-domain lookups return a nullable value.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;

/// <summary>
/// REG.RU's calls, as the service sees them.
/// </summary>
internal partial interface IRegRuApi
{
    /// <summary>
    /// The domain's current nameservers.
    /// </summary>
    Task<RegRuRead<IReadOnlyList<RegRuNameserverHost>>> GetNameserversAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    /// <summary>
    /// RegRuDomainOperations always sends the full host list here, both for a new set of
    /// nameservers and for changing one child host's addresses.
    /// </summary>
    Task<RegRuOutcome> SetNameserversAsync(RegRuConnection connection, RegRuDomainName domain, IReadOnlyList<RegRuNameserverHost> nameservers, CancellationToken ct);

    Task<RegRuOutcome> CancelTransferAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    Task<RegRuOutcome> RegisterNameserverAsync(RegRuConnection connection, RegRuDomainName domain, string host, IReadOnlyList<string> addresses, CancellationToken ct);

    /// <param name="address">Null removes the host outright.</param>
    Task<RegRuOutcome> DeleteNameserverAsync(RegRuConnection connection, RegRuDomainName domain, string host, string? address, CancellationToken ct);

    Task<RegRuOutcome> SetAutoRenewAsync(RegRuConnection connection, RegRuDomainName domain, bool enabled, CancellationToken ct);

    Task<RegRuOutcome> SetWhoisPrivacyAsync(RegRuConnection connection, RegRuDomainName domain, bool enabled, CancellationToken ct);

    Task<RegRuOutcome> UpdateContactsAsync(RegRuConnection connection, RegRuContactChange change, CancellationToken ct);

    /// <summary>
    /// RegRuDomainOperations reports a null contact as NotFound, and in the WHOIS lookup as well.
    /// </summary>
    Task<RegistrarContact?> GetContactAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    Task<RegRuTransferState?> GetTransferStateAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    Task<RegRuRead<IReadOnlyList<RegistrarDsRecord>>> GetDnssecAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    Task<RegRuOutcome> SetDnssecAsync(RegRuConnection connection, RegRuDomainName domain, IReadOnlyList<RegistrarDsRecord> records, CancellationToken ct);

    Task<IReadOnlyList<RegRuDomain>> ListDomainsAsync(RegRuConnection connection, CancellationToken ct);

    /// <summary>
    /// Callers treat a null result as a domain unknown to the account, and read IsHeld, CreatedAt
    /// and ExpiresAt from a found one.
    /// </summary>
    Task<RegRuDomain?> FindDomainAsync(RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);
}
