// Stands in for the Hostpanel SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>A registrar's core jobs.</summary>
public interface IRegistrarOperationsPlugin : IPlugin
{
    /// <summary>Whether a name is free.</summary>
    Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context, CancellationToken ct);

    /// <summary>Registers a name.</summary>
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context, CancellationToken ct);

    /// <summary>Transfers a name in.</summary>
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context, CancellationToken ct);

    /// <summary>Renews a domain.</summary>
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context, CancellationToken ct);

    /// <summary>Whether a domain is still held, or its order pending.</summary>
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Cancels a transfer in.</summary>
    Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Starts a transfer out.</summary>
    Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>The domain's EPP code.</summary>
    Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Sets the domain's nameservers.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context, CancellationToken ct);

    /// <summary>Turns auto-renewal on or off.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context, CancellationToken ct);

    /// <summary>Turns WHOIS privacy on or off.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context, CancellationToken ct);

    /// <summary>Turns the registrar lock on or off.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(
        RegistrarFlagContext context, CancellationToken ct);

    /// <summary>The domain's registrant.</summary>
    Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Sets the domain's contacts.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context, CancellationToken ct);

    /// <summary>The domain's DNS records.</summary>
    Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Adds a DNS record.</summary>
    Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context, CancellationToken ct);

    /// <summary>Replaces a DNS record.</summary>
    Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context, CancellationToken ct);

    /// <summary>Removes a DNS record.</summary>
    Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context, CancellationToken ct);

    /// <summary>The zones' prices.</summary>
    Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(
        RegistrarPricingContext context, CancellationToken ct);

    /// <summary>Tests the account's connection.</summary>
    Task<PanelConnectionTestResult> TestConnectionAsync(
        RegistrarTestConnectionContext context, CancellationToken ct);
}

/// <summary>A registrar that keeps child nameservers.</summary>
public interface IRegistrarChildNameserversPlugin : IPlugin
{
    /// <summary>Creates a child nameserver.</summary>
    Task<OperationResult<RegistrarRefusalReason>> CreateChildNameserverAsync(
        RegistrarChildNameserverContext context, CancellationToken ct);

    /// <summary>Changes a child nameserver's addresses.</summary>
    Task<OperationResult<RegistrarRefusalReason>> UpdateChildNameserverAsync(
        RegistrarChildNameserverContext context, CancellationToken ct);

    /// <summary>Removes a child nameserver.</summary>
    Task<OperationResult<RegistrarRefusalReason>> DeleteChildNameserverAsync(
        RegistrarChildNameserverRemovalContext context, CancellationToken ct);
}

/// <summary>A registrar that answers WHOIS.</summary>
public interface IRegistrarWhoisPlugin : IPlugin
{
    /// <summary>The domain's WHOIS.</summary>
    Task<ValueResult<RegistrarWhois, RegistrarRefusalReason>> GetWhoisAsync(
        RegistrarWhoisContext context, CancellationToken ct);
}

/// <summary>A registrar that lists the account's domains.</summary>
public interface IRegistrarDomainListPlugin : IPlugin
{
    /// <summary>One page of the account's domains.</summary>
    Task<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>> ListDomainsAsync(
        RegistrarDomainListContext context, CancellationToken ct);
}

/// <summary>A registrar that keeps DS records.</summary>
public interface IRegistrarDnssecPlugin : IPlugin
{
    /// <summary>The domain's DS records.</summary>
    Task<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>> GetDnssecAsync(
        RegistrarDomainContext context, CancellationToken ct);

    /// <summary>Sets the domain's DS records.</summary>
    Task<OperationResult<RegistrarRefusalReason>> SetDnssecAsync(
        RegistrarDnssecContext context, CancellationToken ct);
}

/// <summary>A registrar that suggests names.</summary>
public interface IRegistrarSuggestionsPlugin : IPlugin
{
    /// <summary>Names near the query.</summary>
    Task<ValueResult<IReadOnlyList<RegistrarSuggestion>, RegistrarRefusalReason>> GetSuggestionsAsync(
        RegistrarSuggestionsContext context, CancellationToken ct);
}

/// <summary>A registrar that tells the account's balance.</summary>
public interface IRegistrarBalancePlugin : IPlugin
{
    /// <summary>The account's balance.</summary>
    Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> GetBalanceAsync(
        RegistrarBalanceContext context, CancellationToken ct);
}
