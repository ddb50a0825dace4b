/*
 * Names the API function paths and the response caps used against the reseller API; Url joins one
 * of these paths onto the connection's base address.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Domain;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Configuration;

// Endpoint paths are relative to {api_url}.
internal static class RegRuEndpoints
{
    // Authentication smoke test.
    public const string Nop = "nop";

    /// <summary>
    /// Domain-level functions; each value is a relative path that Url appends to the base address,
    /// not a full address.
    /// </summary>
    public const string DomainCheck = "domain/check";
    public const string DomainCreate = "domain/create";
    public const string DomainTransfer = "domain/transfer";
    public const string DomainTransferStatus = "domain/get_transfer_status";
    public const string DomainCancelTransfer = "domain/cancel_transfer";
    public const string DomainNewAuthCode = "domain/set_new_authinfo";
    public const string DomainNameservers = "domain/get_nss";
    public const string DomainUpdateNameservers = "domain/update_nss";
    public const string DomainRegisterNameserver = "domain/register_ns";
    public const string DomainDeleteNameserver = "domain/delete_ns";
    public const string DomainUpdateContacts = "domain/update_contacts";
    public const string DomainPrivatePerson = "domain/update_private_person_flag";
    public const string DomainPrices = "domain/get_prices";
    public const string DomainSuggest = "domain/get_suggest";

    /// <summary>
    /// Service-level functions, covering lookup, listing, details, renewal and the auto-renew flag.
    /// </summary>
    public const string ServiceInfo = "service/get_info";
    public const string ServiceList = "service/get_list";
    public const string ServiceDetails = "service/get_details";
    public const string ServiceRenew = "service/renew";
    public const string ServiceAutoRenew = "service/set_autorenew_flag";

    /// <summary>
    /// Zone functions that read and update resource records.
    /// </summary>
    public const string ZoneRecords = "zone/get_resource_records";
    public const string ZoneUpdate = "zone/update_records";

    /// <summary>
    /// DNSSEC functions covering status, records, adding keys and disabling.
    /// </summary>
    public const string DnssecStatus = "dnssec/get_status";
    public const string DnssecRecords = "dnssec/get_records";
    public const string DnssecAddKeys = "dnssec/add_keys";
    public const string DnssecDisable = "dnssec/disable";

    public const string UserBalance = "user/get_balance";

    /// <summary>
    /// Puts exactly one slash between the base and the path. For example, base B with DomainCheck
    /// gives B/domain/check. Neither part is escaped or trimmed.
    /// </summary>
    public static string Url(RegRuConnection connection, string function) =>
        $"{connection.ApiUrl}/{function}";
}

internal static class RegRuLimits
{
    // Caps on a single response: 8 MiB of body and a 30-second deadline.
    public const int MaxResponseBytes = 8 * 1024 * 1024;
    /// <summary>
    /// This is static readonly rather than const because a TimeSpan cannot be a compile-time
    /// constant.
    /// </summary>
    public static readonly TimeSpan ResponseDeadline = TimeSpan.FromSeconds(30);
}
