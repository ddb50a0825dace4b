using System.Text.Json;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// Turns the documented shapes of the domain answers into the driver's own records, no matter
/// which service produced them.
/// </summary>
internal static class RegRuDomainReader
{
    /// <summary>
    /// Reads an availability answer, which names the domain queried and the zone its verdict
    /// belongs to.
    /// </summary>
    /// <param name="answer">The successful answer of a query for one domain in one zone.</param>
    /// <param name="domain">The domain queried.</param>
    /// <returns>The verdict, or the state an entry's error code maps to.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer in no documented shape.</exception>
    public static RegRuAvailability ReadAvailability(JsonElement answer, RegRuDomainName domain)
    {
        var items = RegRuJson.ReadArray(answer, "domains");
        // The entry naming the queried domain is preferred. If none or several match, an answer
        // with exactly one entry is taken as it is; any other answer is refused.
        var matching = items.Where(candidate => Names(candidate, domain)).ToList();
        var item = matching.Count == 1 ? matching[0] : Only(items);

        var error = RegRuJson.ReadString(item, "error_code");
        // An entry's error code decides the state before result is looked at.
        if (!string.IsNullOrEmpty(error))
        {
            return new RegRuAvailability(RegRuErrors.AvailabilityFor(error), null);
        }

        // Any result other than "Available", including a missing one, counts as unavailable.
        if (RegRuJson.ReadString(item, "result") != "Available")
        {
            return new RegRuAvailability(RegRuAvailabilityState.Unavailable, null);
        }

        // A missing or false is_premium counts as ordinary availability. A premium entry without a
        // valid price still reports Premium, with no quote.
        return RegRuJson.ReadFlag(item, "is_premium") != true
            ? new RegRuAvailability(RegRuAvailabilityState.Available, null)
            : new RegRuAvailability(RegRuAvailabilityState.Premium, ReadPremium(item));
    }

    /// <summary>
    /// Reads a domain the registrar hold, or nothing when the registrar hold no live record of it.
    /// </summary>
    /// <param name="answer">The successful answer of a held-domain query.</param>
    /// <returns>
    /// The held domain, or <see langword="null"/> for a name not found, invalid, deleted or
    /// transferred away.
    /// </returns>
    public static RegRuDomain? ReadHeld(JsonElement answer)
    {
        var service = RegRuItems.Single(answer, "services");
        switch (RegRuItems.OutcomeOf(service))
        {
            case RegRuOutcome.Accepted:
                var entry = ReadEntry(service);
                // A deleted or transferred-away domain is no longer held, so it reads like a name
                // not found.
                return entry.State is RegRuServiceState.Deleted or RegRuServiceState.Transferred ? null : entry;
            case RegRuOutcome.NotFound:
            case RegRuOutcome.InvalidName:
                return null;
            default:
                // Every other outcome is outside what this reader settles.
                throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        }
    }

    /// <summary>
    /// Reads the domain page, every domain named in the answer.
    /// </summary>
    /// <param name="answer">The successful answer of the domain-page query.</param>
    /// <returns>The page, in the page's own order.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer carries no readable domain page.</exception>
    public static IReadOnlyList<RegRuDomain> ReadList(JsonElement answer)
    {
        var domains = new List<RegRuDomain>();
        // One entry without a readable name throws, which fails the whole page.
        domains.AddRange(RegRuJson.ReadArray(answer, "services").Select(ReadEntry));
        return domains;
    }

    /// <summary>
    /// Reads the transfer state the registrar report for a domain, or nothing when the entry is
    /// not accepted.
    /// </summary>
    /// <param name="answer">The successful transfer answer.</param>
    /// <returns>The domain's transfer state, or nothing when the entry is not accepted.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer in no documented shape.</exception>
    public static RegRuTransferState? ReadTransfer(JsonElement answer)
    {
        var entry = RegRuItems.Single(answer, "domains");
        if (RegRuItems.OutcomeOf(entry) != RegRuOutcome.Accepted)
        {
            return null;
        }

        // A missing or unlisted status maps to Other rather than failing.
        return RegRuJson.ReadString(entry, "status") switch
        {
            "pendingTransfer" => RegRuTransferState.Pending,
            "pendingPayment" => RegRuTransferState.PendingPayment,
            "pendingConfirmation" => RegRuTransferState.PendingConfirmation,
            "authinfoError" => RegRuTransferState.AuthCodeError,
            "clientTransferProhibited" => RegRuTransferState.ClientTransferProhibited,
            "transferProhibited" => RegRuTransferState.TransferProhibited,
            "transferError" => RegRuTransferState.TransferError,
            "alreadyTransfered" => RegRuTransferState.AlreadyTransferred,
            "notAvailable" => RegRuTransferState.NotAvailable,
            _ => RegRuTransferState.Other,
        };
    }

    /// <summary>
    /// Reads one domain entry, shared by the page and the single-domain answer.
    /// </summary>
    /// <param name="entry">One domain entry.</param>
    /// <returns>The domain the entry names.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The entry carries no readable name.</exception>
    private static RegRuDomain ReadEntry(JsonElement entry)
    {
        // An entry whose name does not normalize is unreadable, and no other field stands in for
        // it.
        var full = RegRuDomainName.Normalize(RegRuJson.ReadString(entry, "dname"))
                   ?? throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableList);
        // A missing or unknown state letter maps to Unknown rather than failing.
        var state = RegRuJson.ReadString(entry, "state") switch
        {
            "N" => RegRuServiceState.Inactive,
            "A" => RegRuServiceState.Active,
            "S" => RegRuServiceState.Suspended,
            "D" => RegRuServiceState.Deleted,
            "O" => RegRuServiceState.Transferred,
            _ => RegRuServiceState.Unknown,
        };
        return new RegRuDomain(full, state, RegRuDate.Parse(RegRuJson.ReadString(entry, "creation_date")),
            RegRuDate.Parse(RegRuJson.ReadString(entry, "expiration_date")));
    }

    /// <summary>
    /// Reads the registration quote of a premium answer.
    /// </summary>
    /// <param name="item">An availability entry that says premium.</param>
    /// <returns>The quote, or <see langword="null"/> when the entry carries no valid price.</returns>
    private static RegRuPremiumQuote? ReadPremium(JsonElement item)
    {
        // A missing or negative price gives no quote. The renewal price is passed on as read and
        // may be null.
        if (RegRuJson.ReadDecimal(item, "price") is not { } amount || amount < 0)
        {
            return null;
        }

        return new RegRuPremiumQuote(
            RegRuMoney.ToIso(RegRuJson.ReadString(item, "currency")),
            amount,
            RegRuJson.ReadDecimal(item, "renew_price"));
    }

    /// <summary>
    /// Tells whether an entry names the checked domain.
    /// </summary>
    private static bool Names(JsonElement item, RegRuDomainName domain) =>
        RegRuDomainName.Normalize(RegRuJson.ReadString(item, "dname")) == domain.Full;

    /// <summary>
    /// Takes the single entry of an answer the query asked one name for.
    /// </summary>
    /// <param name="items">The entries an availability answer carries.</param>
    /// <returns>The only entry.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer carries no single entry.</exception>
    private static JsonElement Only(IReadOnlyList<JsonElement> items) =>
        items.Count != 1 ? throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer) : items[0];
}
