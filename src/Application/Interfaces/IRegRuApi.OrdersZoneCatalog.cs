using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;

/// <summary>
/// Reg.ru Domain API operations. Every method maps Hostpanel domain types to
/// and from Reg.ru wire payloads; callers never see JSON. Each operation
/// returns its outcome as a value and throws only when the upstream is
/// unavailable, so tests can substitute a fake without any HTTP or JSON.
/// </summary>
internal partial interface IRegRuApi
{
    /// <summary>Answer whether a domain name is free to register.</summary>
    Task<RegRuAvailability> CheckAvailabilityAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    /// <summary>
    /// Covers both registration and transfer; the purchase's kind picks the procedure. A request
    /// once sent cannot be recalled, so an error after sending does not prove that nothing was
    /// bought or charged.
    /// </summary>
    Task<RegRuOutcome> PurchaseAsync(
        RegRuConnection connection, RegRuPurchase purchase, CancellationToken ct);

    Task<RegRuOutcome> RenewAsync(
        RegRuConnection connection, RegRuDomainName domain, int years, CancellationToken ct);

    /// <summary>
    /// Stores the authorisation code for a transfer. A wrong or outdated code resolves to
    /// AuthCodeInvalid rather than throwing.
    /// </summary>
    Task<RegRuOutcome> SetTransferAuthCodeAsync(
        RegRuConnection connection, RegRuDomainName domain, string authCode, CancellationToken ct);

    Task<RegRuRead<RegRuZone>> GetZoneAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct);

    /// <summary>
    /// All changes in the list are submitted in one call.
    /// </summary>
    Task<RegRuOutcome> ChangeZoneAsync(
        RegRuConnection connection, RegRuDomainName domain,
        IReadOnlyList<RegRuZoneChange> changes, CancellationToken ct);

    /// <summary>
    /// Price, suggestion and balance reads return their values bare, with no RegRuRead wrapper.
    /// </summary>
    Task<IReadOnlyList<RegRuTldPrice>> GetPricesAsync(
        RegRuConnection connection, CancellationToken ct);

    Task<IReadOnlyList<RegRuSuggestion>> GetSuggestionsAsync(
        RegRuConnection connection, string query,
        IReadOnlyList<string> zones, CancellationToken ct);

    Task<RegRuBalance> GetBalanceAsync(
        RegRuConnection connection, CancellationToken ct);

    /// <summary>
    /// Yields no value, so the only result is whether it throws.
    /// </summary>
    Task CheckAccountAsync(RegRuConnection connection, CancellationToken ct);
}
