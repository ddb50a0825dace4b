/*
 * Exposes reg.ru to the panel as a registrar by implementing the registrar, WHOIS, domain list,
 * DNSSEC, suggestions, balance, child nameserver and status interfaces on one class. The
 * constructor builds a single API client over the panel transport and passes it, with one shared
 * call runner, to four operation objects. Each interface method forwards its context and
 * cancellation token unchanged to one of them, except three that answer NotSupported without
 * making any call. Connection tests use the connection the caller supplies. The status check
 * instead builds a connection from the plugin's own configuration and turns the runner's verdict
 * into a report through RegRuStatusReports.
 */
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// Registrar plugin that drives the <c>reg.ru</c> reseller API under the id <c>regru</c>. The
/// operations <c>reg.ru</c> cannot answer report NotSupported.
/// </summary>
public sealed class RegRuRegistrarPlugin :
    RegistrarProviderBase,
    IRegistrarOperationsPlugin,
    IRegistrarWhoisPlugin,
    IRegistrarDomainListPlugin,
    IRegistrarDnssecPlugin,
    IRegistrarSuggestionsPlugin,
    IRegistrarBalancePlugin,
    IRegistrarChildNameserversPlugin,
    IPluginStatus
{
    /// <summary>The plugin id, as the panel registered it.</summary>
    public const string PluginId = "regru";

    /// <summary>
    /// Order operations, which back availability, registration, transfer, renewal and the
    /// active-domain check.
    /// </summary>
    private readonly RegRuOrderOperations _orders;
    /// <summary>
    /// Domain operations, which back transfer cancellation, nameservers, auto-renew and WHOIS
    /// privacy flags, child nameservers, contacts, domain listing, WHOIS and DNSSEC.
    /// </summary>
    private readonly RegRuDomainOperations _domains;
    /// <summary>
    /// Zone operations, which back reading, adding, updating and deleting DNS records.
    /// </summary>
    private readonly RegRuZoneOperations _zones;
    /// <summary>
    /// Catalog operations, which back TLD pricing, name suggestions and the account balance.
    /// </summary>
    private readonly RegRuCatalogOperations _catalog;
    /// <summary>
    /// Held as a field as well as passed to the operation objects, because TestConnectionAsync and
    /// GetStatusAsync call it directly with no operation object in between.
    /// </summary>
    private readonly RegRuCallRunner _runner;

    /// <summary>Creates the plugin against the API and its bounded reply window.</summary>
    public RegRuRegistrarPlugin(IConfiguration configuration, ILogger<RegRuRegistrarPlugin> logger,
        IPanelTransport transport)
        : this(configuration, logger, transport, RegRuLimits.ResponseDeadline, TimeProvider.System)
    {
    }

    // Seam for tests: the reply deadline and the clock can be supplied.
    internal RegRuRegistrarPlugin(IConfiguration configuration, ILogger<RegRuRegistrarPlugin> logger,
        IPanelTransport transport, TimeSpan deadline, TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        // One API client is built per plugin instance and shared by the runner and the four
        // operation objects. The deadline and clock given here go into RegRuHttp, so the calls
        // made through this client all use them. By default these are RegRuLimits.ResponseDeadline
        // and TimeProvider.System, and tests can pass their own through this constructor.
        var api = new RegRuApiClient(new RegRuHttp(transport, deadline, time), logger);
        // The runner must be created before the operation objects because each of them takes it as
        // a constructor argument. As a result, the operation objects, the connection test and the
        // status check all work through this same runner instance.
        _runner = new RegRuCallRunner(api, logger);
        // Order and domain operations receive the plugin's logger along with the shared client and
        // runner.
        _orders = new RegRuOrderOperations(api, _runner, logger);
        _domains = new RegRuDomainOperations(api, _runner, logger);
        // The zone and catalog operations are constructed without a logger, so adding logging
        // there means changing their constructors.
        _zones = new RegRuZoneOperations(api, _runner);
        _catalog = new RegRuCatalogOperations(api, _runner);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context, CancellationToken ct) => _orders.CheckAvailabilityAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context, CancellationToken ct) => _orders.RegisterAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context, CancellationToken ct) => _orders.TransferAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context, CancellationToken ct) => _orders.RenewAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context, CancellationToken ct) => _orders.CheckDomainActiveAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(
        RegistrarDomainContext context, CancellationToken ct) => _domains.CancelTransferAsync(context, ct);

    /// <inheritdoc />
    // An outgoing transfer is not started from this side; the operation is reported as not supported.
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context, CancellationToken ct)
        => Task.FromResult(OperationResult<RegistrarRefusalReason>.NotSupported());

    /// <inheritdoc />
    // The EPP authorisation code is not retrieved through this plugin; the operation is reported
    // as not supported.
    public Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context, CancellationToken ct)
        => Task.FromResult(ValueResult<RegistrarEppCode, RegistrarRefusalReason>.NotSupported());

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context, CancellationToken ct) => _domains.SetNameserversAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context, CancellationToken ct) => _domains.SetAutoRenewAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context, CancellationToken ct) => _domains.SetWhoisPrivacyAsync(context, ct);

    /// <inheritdoc />
    // The registrar lock is not set through this plugin; the operation is reported as not supported.
    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(
        RegistrarFlagContext context, CancellationToken ct)
        => Task.FromResult(OperationResult<RegistrarRefusalReason>.NotSupported());

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> CreateChildNameserverAsync(
        RegistrarChildNameserverContext context, CancellationToken ct) => _domains.CreateChildNameserverAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> UpdateChildNameserverAsync(
        RegistrarChildNameserverContext context, CancellationToken ct) => _domains.UpdateChildNameserverAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> DeleteChildNameserverAsync(
        RegistrarChildNameserverRemovalContext context, CancellationToken ct)
        => _domains.DeleteChildNameserverAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context, CancellationToken ct) => _domains.GetContactAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context, CancellationToken ct) => _domains.SetContactAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context, CancellationToken ct) => _zones.GetDnsRecordsAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context, CancellationToken ct) => _zones.AddDnsRecordAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context, CancellationToken ct) => _zones.UpdateDnsRecordAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context, CancellationToken ct) => _zones.DeleteDnsRecordAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(
        RegistrarPricingContext context, CancellationToken ct) => _catalog.GetTldPricingAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>> ListDomainsAsync(
        RegistrarDomainListContext context, CancellationToken ct) => _domains.ListDomainsAsync(context, ct);

    /// <inheritdoc />
    public Task<PanelConnectionTestResult> TestConnectionAsync(
        RegistrarTestConnectionContext context, CancellationToken ct)
        => _runner.TestConnectionAsync(context.Connection, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarWhois, RegistrarRefusalReason>> GetWhoisAsync(
        RegistrarWhoisContext context, CancellationToken ct) => _domains.GetWhoisAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>> GetDnssecAsync(
        RegistrarDomainContext context, CancellationToken ct) => _domains.GetDnssecAsync(context, ct);

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetDnssecAsync(
        RegistrarDnssecContext context, CancellationToken ct) => _domains.SetDnssecAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarSuggestion>, RegistrarRefusalReason>> GetSuggestionsAsync(
        RegistrarSuggestionsContext context, CancellationToken ct) => _catalog.GetSuggestionsAsync(context, ct);

    /// <inheritdoc />
    public Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> GetBalanceAsync(
        RegistrarBalanceContext context, CancellationToken ct) => _catalog.GetBalanceAsync(context, ct);

    /// <inheritdoc />
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        // The status check ignores any caller-supplied connection. It reads the username, password
        // and API URL from the plugin configuration through GetConfig. The report therefore
        // reflects the stored settings rather than any connection passed to TestConnectionAsync.
        var connection = new RegistrarConnection(GetConfig("username"),
            GetConfig("password"), GetConfig("api_url"), null, false);

        // The runner reduces the check to a RegRuConnectionState, and RegRuStatusReports.From maps
        // that state to a report. Only Connected yields PluginHealth.Healthy. NotConfigured,
        // CredentialRefused, AddressNotAllowed, AccountNotPermitted and Unreachable each yield
        // Unhealthy with the matching resource key; for example, CredentialRefused becomes
        // Unhealthy with status.credentialRefused. A state value with no arm in that switch throws
        // ArgumentOutOfRangeException out of this method rather than producing a report, so adding
        // a state means adding its arm there as well.
        return RegRuStatusReports.From(await _runner.CheckAsync(connection, ct));
    }
}

/// <summary>Turns a <see cref="RegRuConnectionState"/> into an operator-facing report.</summary>
internal static class RegRuStatusReports
{
    /// <summary>Report resource key for a working connection.</summary>
    public const string Connected = "status.connected";

    /// <summary>Report resource key for a connection without credentials.</summary>
    public const string NotConfigured = "status.notConfigured";

    /// <summary>Report resource key for rejected credentials.</summary>
    public const string CredentialRefused = "status.credentialRefused";

    /// <summary>Report resource key for a source address that is not allow-listed.</summary>
    public const string AddressNotAllowed = "status.addressNotAllowed";

    /// <summary>Report resource key for a missing "Domains" permission.</summary>
    public const string AccountNotPermitted = "status.accountNotPermitted";

    /// <summary>Report resource key for an unreachable endpoint.</summary>
    public const string Unreachable = "status.unreachable";

    /// <summary>Maps a check result onto the panel's report and reason keys.</summary>
    public static PluginStatusReport From(RegRuConnectionState state) => state switch
    {
        RegRuConnectionState.Connected => new PluginStatusReport(PluginHealth.Healthy, Connected),
        RegRuConnectionState.NotConfigured => new PluginStatusReport(PluginHealth.Unhealthy, NotConfigured),
        RegRuConnectionState.CredentialRefused => new PluginStatusReport(PluginHealth.Unhealthy,
            CredentialRefused),
        RegRuConnectionState.AddressNotAllowed => new PluginStatusReport(PluginHealth.Unhealthy,
            AddressNotAllowed),
        RegRuConnectionState.AccountNotPermitted => new PluginStatusReport(PluginHealth.Unhealthy,
            AccountNotPermitted),
        RegRuConnectionState.Unreachable => new PluginStatusReport(PluginHealth.Unhealthy, Unreachable),
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, "The state is not known.")
    };
}
