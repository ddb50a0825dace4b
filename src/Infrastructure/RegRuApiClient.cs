/*
 * Turns each registrar operation into one REG.RU API call, or two for the DNSSEC read, and then
 * into a domain result. Each public method builds a wire request, serializes it with
 * RegRuJson.Write and sends it through CallAsync, which calls the shared RegRuHttp, logs the call
 * and parses a RegRuEnvelope that the caller disposes. Reads either throw on a failed envelope
 * through RequireSuccess, returning null only when the error maps to NotFound, or hand back a
 * RegRuRead that carries the mapped refusal as a value. Writes return a RegRuOutcome: failed
 * envelopes map through RegRuErrors.OutcomeFor, and successful ones may still be checked per item,
 * by a status field or by a proof field. The class keeps no state beyond its two injected
 * collaborators.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure;

// ---------------------------------------------------------------------------
// Translates the registrar operations into REG.RU calls. Every write answers
// whether REG.RU accepted it.
// ---------------------------------------------------------------------------
internal sealed class RegRuApiClient : IRegRuApi
{
    // The flag on domain/get_prices that requests the renewal prices.
    private const int WithRenewalPrices = 1;

    /// <summary>
    /// Sent to service/get_list as the service type, so the listing is asked for domain services.
    /// </summary>
    private const string DomainServiceType = "domain";

    /// <summary>
    /// The transport behind every call; only CallAsync uses it.
    /// </summary>
    private readonly RegRuHttp _http;
    /// <summary>
    /// Receives one debug line per call from CallAsync.
    /// </summary>
    private readonly ILogger _logger;

    public RegRuApiClient(RegRuHttp http, ILogger logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task CheckAccountAsync(RegRuConnection connection, CancellationToken ct)
    {
        // "nop" is sent with no input JSON and its answer is discarded, so it only probes the
        // connection; any failed envelope becomes the exception thrown by RequireSuccess.
        using var envelope = await CallAsync(connection, "nop", null, ct);
        RequireSuccess(envelope);
    }

    public async Task<RegRuAvailability> CheckAvailabilityAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "domain/check", RegRuJson.Write(request), ct);
        // The reader is given the queried domain as well as the answer.
        return RegRuDomainReader.ReadAvailability(RequireSuccess(envelope), domain);
    }

    public async Task<RegRuDomain?> FindDomainAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "service/get_info", RegRuJson.Write(request), ct);
        // A failure that maps to NotFound yields null, while any other failure reaches
        // RequireSuccess and throws, so callers can tell a missing domain from a broken reply.
        return IsAbsent(envelope) ? null : RegRuDomainReader.ReadHeld(RequireSuccess(envelope));
    }

    public async Task<IReadOnlyList<RegRuDomain>> ListDomainsAsync(
        RegRuConnection connection, CancellationToken ct)
    {
        var request = new RegRuListWire(DomainServiceType);
        using var envelope = await CallAsync(
            connection, "service/get_list", RegRuJson.Write(request), ct);
        // There is no absent case here: any failed envelope throws.
        return RegRuDomainReader.ReadList(RequireSuccess(envelope));
    }

    public async Task<RegRuTransferState?> GetTransferStateAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "domain/get_transfer_status", RegRuJson.Write(request), ct);
        // Same split as FindDomainAsync: NotFound gives null, and any other failure throws.
        return IsAbsent(envelope) ? null : RegRuDomainReader.ReadTransfer(RequireSuccess(envelope));
    }

    public async Task<RegRuOutcome> PurchaseAsync(
        RegRuConnection connection, RegRuPurchase purchase, CancellationToken ct)
    {
        // Any kind other than Registration is sent as a transfer.
        var function = purchase.Kind == RegRuPurchaseKind.Registration
            ? "domain/create"
            : "domain/transfer";
        var request = RegRuWireMapper.ToOrder(purchase);
        using var envelope = await CallAsync(connection, function, RegRuJson.Write(request), ct);
        // A refused order returns its mapped outcome without throwing; the bill_id check below
        // applies only to envelopes that report success.
        if (!envelope.IsSuccess) return RegRuErrors.OutcomeFor(envelope.ErrorCode);

        // The reply names the invoice that was raised. Without one the order
        // did not actually go through, whatever the reply claims.
        if (!RegRuJson.TryGet(envelope.Answer, "bill_id", out _))
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.NoProofOfPurchase);
        return RegRuOutcome.Accepted;
    }

    public async Task<RegRuOutcome> RenewAsync(
        RegRuConnection connection, RegRuDomainName domain, int years, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToRenewal(domain, years);
        using var envelope = await CallAsync(
            connection, "service/renew", RegRuJson.Write(request), ct);
        if (!envelope.IsSuccess) return RegRuErrors.OutcomeFor(envelope.ErrorCode);

        // A 2xx reply still carries a per-item verdict: REG.RU may have raised
        // an invoice instead of renewing, which is declined funds, not a fact.
        var outcome = RegRuItems.OutcomeOf(RegRuItems.Single(envelope.Answer, "services"));
        // An item-level refusal is returned as it stands, and only an accepted item goes on to the
        // top-level status check.
        if (outcome != RegRuOutcome.Accepted) return outcome;

        var status = RegRuJson.ReadString(envelope.Answer, "status");
        // For example, status "only_bill_created" returns InsufficientFunds, "renew_success"
        // returns Accepted, and any other value, null included, throws NoProofOfPurchase.
        if (status == "only_bill_created") return RegRuOutcome.InsufficientFunds;
        if (status != "renew_success")
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.NoProofOfPurchase);
        return RegRuOutcome.Accepted;
    }

    public async Task<RegRuOutcome> CancelTransferAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = new RegRuDomainRefWire(domain.Full);
        using var envelope = await CallAsync(
            connection, "domain/cancel_transfer", RegRuJson.Write(request), ct);
        return envelope.IsSuccess ? RegRuOutcome.Accepted : RegRuErrors.OutcomeFor(envelope.ErrorCode);
    }

    public async Task<RegRuOutcome> SetTransferAuthCodeAsync(
        RegRuConnection connection, RegRuDomainName domain, string authCode, CancellationToken ct)
    {
        // The auth code is passed through as given.
        var request = new RegRuAuthCodeWire(domain.Full, authCode);
        using var envelope = await CallAsync(
            connection, "domain/set_new_authinfo", RegRuJson.Write(request), ct);
        return envelope.IsSuccess ? RegRuOutcome.Accepted : RegRuErrors.OutcomeFor(envelope.ErrorCode);
    }

    public async Task<RegRuRead<IReadOnlyList<RegRuNameserverHost>>> GetNameserversAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "domain/get_nss", RegRuJson.Write(request), ct);
        // A refusal comes back as a Refused value rather than an exception; parsing a successful
        // answer is left to RegRuNameserverReader.
        return envelope.IsSuccess
            ? RegRuNameserverReader.Read(envelope.Answer)
            : RegRuRead<IReadOnlyList<RegRuNameserverHost>>.Refused(RegRuErrors.OutcomeFor(envelope.ErrorCode));
    }

    public async Task<RegRuOutcome> SetNameserversAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        IReadOnlyList<RegRuNameserverHost> nameservers,
        CancellationToken ct)
    {
        // The one domain reference is wrapped in a one-element array, and ItemOutcome then reads
        // the single entry under "domains" in the answer.
        var request = new RegRuNameserversWire(
            [new RegRuDomainRefWire(domain.Full)],
            RegRuWireMapper.ToNameservers(nameservers));
        using var envelope = await CallAsync(
            connection, "domain/update_nss", RegRuJson.Write(request), ct);
        return ItemOutcome(envelope, "domains");
    }

    public async Task<RegRuOutcome> RegisterNameserverAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        string host,
        IReadOnlyList<string> addresses,
        CancellationToken ct)
    {
        var request = new RegRuNameserverHostWire(domain.Full, host, string.Join(',', addresses));
        using var envelope = await CallAsync(
            connection, "domain/register_ns", RegRuJson.Write(request), ct);
        return RegistryOutcome(envelope);
    }

    public async Task<RegRuOutcome> DeleteNameserverAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        string host,
        string? address,
        CancellationToken ct)
    {
        // A null address is passed unchanged into the wire object.
        var request = new RegRuNameserverHostWire(domain.Full, host, address);
        using var envelope = await CallAsync(
            connection, "domain/delete_ns", RegRuJson.Write(request), ct);
        return RegistryOutcome(envelope);
    }

    public async Task<RegRuOutcome> SetAutoRenewAsync(
        RegRuConnection connection, RegRuDomainName domain, bool enabled, CancellationToken ct)
    {
        // The flag is encoded as 1 for enabled and 0 for disabled.
        var request = new RegRuFlagWire(domain.Full, enabled ? 1 : 0);
        using var envelope = await CallAsync(
            connection, "service/set_autorenew_flag", RegRuJson.Write(request), ct);
        return envelope.IsSuccess ? RegRuOutcome.Accepted : RegRuErrors.OutcomeFor(envelope.ErrorCode);
    }

    public async Task<RegRuOutcome> SetWhoisPrivacyAsync(
        RegRuConnection connection, RegRuDomainName domain, bool enabled, CancellationToken ct)
    {
        // The same 1/0 encoding, wrapped in a one-domain list that is checked per item through
        // "domains".
        var request = new RegRuPrivacyWire([new RegRuDomainRefWire(domain.Full)], enabled ? 1 : 0);
        using var envelope = await CallAsync(
            connection, "domain/update_private_person_flag", RegRuJson.Write(request), ct);
        return ItemOutcome(envelope, "domains");
    }

    public async Task<RegRuOutcome> UpdateContactsAsync(
        RegRuConnection connection, RegRuContactChange change, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToContacts(change);
        using var envelope = await CallAsync(
            connection, "domain/update_contacts", RegRuJson.Write(request), ct);
        // Contact changes are accepted only when the single "domains" item reports acceptance.
        return ItemOutcome(envelope, "domains");
    }

    public async Task<RegistrarContact?> GetContactAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "service/get_details", RegRuJson.Write(request), ct);
        // Same split as FindDomainAsync: NotFound gives null, and any other failure throws from
        // RequireSuccess.
        return IsAbsent(envelope) ? null : RegRuContactReader.Read(RequireSuccess(envelope));
    }

    public async Task<RegRuRead<RegRuZone>> GetZoneAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        using var envelope = await CallAsync(
            connection, "zone/get_resource_records", RegRuJson.Write(request), ct);
        return envelope.IsSuccess
            ? RegRuZoneReader.Read(envelope.Answer)
            : RegRuRead<RegRuZone>.Refused(RegRuErrors.OutcomeFor(envelope.ErrorCode));
    }

    public async Task<RegRuOutcome> ChangeZoneAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        IReadOnlyList<RegRuZoneChange> changes,
        CancellationToken ct)
    {
        // Each change is mapped by RegRuWireMapper.ToAction in list order, so the actions are sent
        // in the order the caller gave them.
        var request = new RegRuZoneUpdateWire(
            [new RegRuDomainRefWire(domain.Full)],
            changes.Select(RegRuWireMapper.ToAction).ToArray());
        using var envelope = await CallAsync(
            connection, "zone/update_records", RegRuJson.Write(request), ct);
        // A successful reply is judged by RegRuZoneReader.ReadChange rather than by ItemOutcome.
        return envelope.IsSuccess
            ? RegRuZoneReader.ReadChange(envelope.Answer)
            : RegRuErrors.OutcomeFor(envelope.ErrorCode);
    }

    public async Task<RegRuRead<IReadOnlyList<RegistrarDsRecord>>> GetDnssecAsync(
        RegRuConnection connection, RegRuDomainName domain, CancellationToken ct)
    {
        var request = RegRuWireMapper.ToDomains(domain);
        // This is a two-step read: the keystore status is fetched first, and the DS rows are
        // fetched only when that status is "enabled".
        using var status = await CallAsync(
            connection, "dnssec/get_status", RegRuJson.Write(request), ct);
        if (!status.IsSuccess)
            return RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Refused(RegRuErrors.OutcomeFor(status.ErrorCode));

        // ReadStatus yields an item outcome and a keystore state, and a non-accepted outcome
        // becomes Refused before the keystore state is examined.
        var (outcome, keystore) = RegRuDnssecReader.ReadStatus(status.Answer);
        if (outcome != RegRuOutcome.Accepted) return RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Refused(outcome);

        switch (keystore)
        {
            case "disabled":
                // A disabled keystore reads as a found, empty record list rather than as a
                // refusal.
                return RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Found(Array.Empty<RegistrarDsRecord>());
            case "enabled":
                // The same request object is serialized again for the second call; its envelope is
                // disposed when the using block exits on return.
                using (var keys = await CallAsync(
                    connection, "dnssec/get_records", RegRuJson.Write(request), ct))
                {
                    return keys.IsSuccess
                        ? RegRuDnssecReader.ReadRecords(keys.Answer)
                        : RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Refused(RegRuErrors.OutcomeFor(keys.ErrorCode));
                }
            case "updating":
                // Reading the rows now would report the domain as unsigned.
                throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.DnssecInProgress);
            default:
                // Any other keystore value, including a missing one, is treated as unreadable and
                // throws.
                throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableDnssec);
        }
    }

    public async Task<RegRuOutcome> SetDnssecAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        IReadOnlyList<RegistrarDsRecord> records,
        CancellationToken ct)
    {
        // An empty set switches DNSSEC off for the domain; otherwise the keys are added.
        if (records.Count == 0)
        {
            // The disable call takes the plain domain request; both branches judge success by the
            // single "domains" item.
            var request = RegRuWireMapper.ToDomains(domain);
            using var envelope = await CallAsync(
                connection, "dnssec/disable", RegRuJson.Write(request), ct);
            return ItemOutcome(envelope, "domains");
        }
        else
        {
            // Every record is converted by RegRuDnssecReader.Write together with the domain, and
            // all keys go under one domain entry inside a one-element array.
            var request = new RegRuDnssecKeysWire(
                [new RegRuDnssecDomainWire(domain.Full,
                    records.Select(record => RegRuDnssecReader.Write(domain, record)).ToArray())]);
            using var envelope = await CallAsync(
                connection, "dnssec/add_keys", RegRuJson.Write(request), ct);
            return ItemOutcome(envelope, "domains");
        }
    }

    public async Task<IReadOnlyList<RegRuTldPrice>> GetPricesAsync(
        RegRuConnection connection, CancellationToken ct)
    {
        // Prices are requested in RUR, and the same currency is passed to the reader below.
        var request = new RegRuPricesWire(WithRenewalPrices, "RUR");
        using var envelope = await CallAsync(
            connection, "domain/get_prices", RegRuJson.Write(request), ct);
        return RegRuCatalogReader.ReadPrices(RequireSuccess(envelope), "RUR");
    }

    public async Task<IReadOnlyList<RegRuSuggestion>> GetSuggestionsAsync(
        RegRuConnection connection, string query, IReadOnlyList<string> zones, CancellationToken ct)
    {
        // An empty zone list is sent as null rather than as an empty array.
        var request = new RegRuSuggestWire(query, zones.Count == 0 ? null : zones);
        using var envelope = await CallAsync(
            connection, "domain/get_suggest", RegRuJson.Write(request), ct);
        return RegRuCatalogReader.ReadSuggestions(RequireSuccess(envelope));
    }

    public async Task<RegRuBalance> GetBalanceAsync(RegRuConnection connection, CancellationToken ct)
    {
        // The balance is requested in RUR, the currency the reader is also given.
        var request = new RegRuBalanceWire("RUR");
        using var envelope = await CallAsync(
            connection, "user/get_balance", RegRuJson.Write(request), ct);
        return RegRuCatalogReader.ReadBalance(RequireSuccess(envelope), "RUR");
    }

    // --- helpers ------------------------------------------------------------

    private static JsonElement RequireSuccess(RegRuEnvelope envelope)
    {
        // Every failed envelope throws UnreadableAnswer whatever its error code, so methods that
        // want a softer result check IsSuccess or IsAbsent first.
        if (!envelope.IsSuccess)
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        return envelope.Answer;
    }

    /// <summary>
    /// True only for a failed envelope whose code maps to NotFound; a successful envelope is never
    /// absent.
    /// </summary>
    private static bool IsAbsent(RegRuEnvelope envelope)
        => !envelope.IsSuccess
            && RegRuErrors.OutcomeFor(envelope.ErrorCode) is RegRuOutcome.NotFound;

    // The acceptance check REG.RU asks of a change applied per domain.
    private static RegRuOutcome ItemOutcome(RegRuEnvelope envelope, string member)
    {
        // Only the single entry under the given member is checked, through RegRuItems.Single.
        if (!envelope.IsSuccess) return RegRuErrors.OutcomeFor(envelope.ErrorCode);
        return RegRuItems.OutcomeOf(RegRuItems.Single(envelope.Answer, member));
    }

    // A change to a nameserver record reports its status inside "resp".
    private static RegRuOutcome RegistryOutcome(RegRuEnvelope envelope)
    {
        if (!envelope.IsSuccess) return RegRuErrors.OutcomeFor(envelope.ErrorCode);
        // A missing "resp" object or a missing status string inside it throws UnreadableAnswer.
        if (!RegRuJson.TryGet(envelope.Answer, "resp", out var resp)
            || RegRuJson.ReadString(resp, "status") is not { } status)
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);

        // Any status other than "success" becomes Declined, with no finer mapping.
        return status == "success" ? RegRuOutcome.Accepted : RegRuOutcome.Declined;
    }

    private async Task<RegRuEnvelope> CallAsync(
        RegRuConnection connection, string function, string? inputJson, CancellationToken ct)
    {
        // Only the function name and the numeric HTTP status are logged; the input JSON is not.
        var reply = await _http.SendAsync(connection, function, inputJson, ct);
        _logger.LogDebug("REG.RU {Function} answered {Status}.", function, (int)reply.Status);
        // The parsed envelope is returned to the caller, which owns it and disposes it through its
        // using statement.
        return RegRuEnvelope.Read(reply);
    }
}
