using System.Text.Json;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// Turns the documented shapes of <c>get_prices</c> and <c>get_suggestion</c> into the domain's
/// lookups.
/// </summary>
internal static class RegRuCatalogReader
{
    private const string IdnPriceKeyPrefix = "__idn.";
    private const string ProbeLabel = "a";

    /// <summary>
    /// Reads the ordinary domain zones out of a <c>get_prices</c> answer. Each zone carries two
    /// prices and the period span the registrar register it in; the synthetic IDN-cost bucket
    /// (an <c>__idn.</c>-prefixed key) is not a zone and is dropped.
    /// </summary>
    /// <param name="answer">The successful <c>get_prices</c> answer.</param>
    /// <param name="currency">The currency every other read is priced in.</param>
    /// <returns>Every zone the registrar register a one-year term of, with its two prices.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">
    /// The catalogue is not in the work currency or carries no price object.
    /// </exception>
    public static IReadOnlyList<RegRuTldPrice> ReadPrices(JsonElement answer, string currency)
    {
        // The catalogue must be priced in the work currency. A mismatched or missing currency, or
        // a price table that is absent or not an object, refuses the whole catalogue; nothing is
        // read from it.
        if (RegRuJson.ReadString(answer, "currency") != currency
            || !RegRuJson.TryGet(answer, "prices", out var prices)
            || prices.ValueKind != JsonValueKind.Object)
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        }

        var zones = new List<RegRuTldPrice>();
        foreach (var entry in prices.EnumerateObject())
        {
            // A bucket that is not a sellable one-year zone comes back null and is skipped, so the
            // list keeps the object's own order minus those buckets.
            var zone = ReadZone(entry.Name, entry.Value);
            if (zone is not null)
            {
                zones.Add(zone);
            }
        }

        return zones;
    }

    /// <summary>
    /// Reads the candidate domains out of a <c>get_suggestion</c> answer, each with the zones the
    /// registrar hold it free in. A candidate without a name is not a suggestion.
    /// </summary>
    /// <param name="answer">The successful <c>get_suggestion</c> answer.</param>
    /// <returns>Every offered alternative in the order the registrar list them.</returns>
    public static IReadOnlyList<RegRuSuggestion> ReadSuggestions(JsonElement answer)
    {
        var suggestions = new List<RegRuSuggestion>();
        foreach (var element in RegRuJson.ReadArray(answer, "suggestions"))
        {
            var name = RegRuJson.ReadString(element, "name");
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            // A missing or non-array avail_in still keeps the suggestion, with no zones.
            // Non-string and empty zone items are dropped.
            var freeIn = RegRuJson.TryGet(element, "avail_in", out var zones) && zones.ValueKind == JsonValueKind.Array
                ? zones.EnumerateArray()
                    .Where(zone => zone.ValueKind == JsonValueKind.String)
                    .Select(zone => zone.GetString() ?? string.Empty).Where(zone => zone.Length > 0).ToList()
                : [];
            suggestions.Add(new RegRuSuggestion(name, freeIn));
        }

        return suggestions;
    }

    /// <summary>
    /// Reads the balance off a <c>get_balance</c> answer.
    /// </summary>
    /// <param name="answer">The successful <c>get_balance</c> answer.</param>
    /// <param name="currency">The account's reporting currency, which a work answer must match.</param>
    /// <returns>The balance in roubles.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer in another currency or no balance.</exception>
    public static RegRuBalance ReadBalance(JsonElement answer, string currency)
    {
        var amount = RegRuJson.ReadDecimal(answer, "prepay");
        // A missing or negative prepay is refused, as is a currency mismatch.
        if (RegRuJson.ReadString(answer, "currency") != currency || amount is null || amount.Value < 0)
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        }

        return new RegRuBalance("RUB", amount.Value);
    }

    /// <summary>
    /// Reads one catalogue bucket into the zone it prices, or nothing for a bucket that is not a
    /// zone the registrar register a one-year term of.
    /// </summary>
    /// <param name="key">The bucket's key — the zone without its lead label, or an IDN-cost key.</param>
    /// <param name="prices">The bucket's price object.</param>
    /// <returns>
    /// The zone, or nothing for a synthetic IDN-cost bucket, one without both prices or one without
    /// a one-year term.
    /// </returns>
    private static RegRuTldPrice? ReadZone(string key, JsonElement prices)
    {
        if (key.StartsWith(IdnPriceKeyPrefix, StringComparison.Ordinal))
        {
            return null;
        }

        // The key is a bare zone, so a one-letter label is put in front to let the full-name
        // normalizer check it. For example, key "ru" is probed as "a.ru".
        var probe = RegRuDomainName.Normalize(ProbeLabel + '.' + key);
        var registration = RegRuJson.ReadDecimal(prices, "reg_price");
        var renewal = RegRuJson.ReadDecimal(prices, "renew_price");
        var minimum = RegRuJson.ReadInt(prices, "reg_min_period");
        var maximum = RegRuJson.ReadInt(prices, "reg_max_period");
        // A null bound fails its pattern, so a bucket missing either period counts as having no
        // one-year term. For example, min 1 and max 10 pass, and min 2 fails.
        var oneYear = minimum is <= 1 && maximum is >= 1;
        if (probe is null || registration is null or < 0 || renewal is null or < 0 || !oneYear)
        {
            return null;
        }

        // Cuts the probe label and its dot (two characters) off the normalized probe, leaving the
        // zone: "a.ru" gives "ru".
        return new RegRuTldPrice(probe[(ProbeLabel.Length + 1)..], registration.Value, renewal.Value);
    }
}
