/*
 * Reads the zone group's answers into the integration's terms: a listing becomes records plus a
 * default TTL, and a change becomes one outcome. Both readers take the first "domains" item
 * through RegRuItems.Single and return its outcome at once unless it is accepted. Records of a
 * type outside the known set are skipped rather than failing the read. A known record with no
 * content, or with no priority where its type needs one, throws UnreadableZone.
 */
using System.Globalization;
using System.Text.Json;

using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>Reads the two answers of the zone group: the listing, and a change's outcome.</summary>
internal static class RegRuZoneReader
{
    /// <summary>
    /// Matched ignoring case; records of any other type never reach ReadRecord.
    /// </summary>
    private static readonly string[] KnownTypes = ["A", "AAAA", "CNAME", "MX", "TXT", "NS", "SRV", "CAA"];

    public static RegRuRead<RegRuZone> Read(JsonElement answer)
    {
        var item = RegRuItems.Single(answer, "domains");
        var outcome = RegRuItems.OutcomeOf(item);
        if (outcome != RegRuOutcome.Accepted)
        {
            return RegRuRead<RegRuZone>.Refused(outcome);
        }

        var records = RegRuJson.ReadArray(item, "rrs")
            .Where(record => IsKnownType(RegRuJson.ReadString(record, "rectype")))
            .Select(ReadRecord)
            .ToList();
        // With no soa member the default TTL is 0; its ttl text goes through Seconds, so "1h"
        // gives 3600.
        var defaultTtl = RegRuJson.TryGet(item, "soa", out var authority) ? Seconds(RegRuJson.ReadString(authority, "ttl")) : 0;
        return RegRuRead<RegRuZone>.Found(new RegRuZone(records, defaultTtl));
    }

    public static RegRuOutcome ReadChange(JsonElement answer)
    {
        var item = RegRuItems.Single(answer, "domains");
        var outcome = RegRuItems.OutcomeOf(item);
        if (outcome != RegRuOutcome.Accepted)
        {
            return outcome;
        }

        // An absent or empty action list leaves the item's acceptance standing; otherwise the
        // first action not accepted is the answer.
        foreach (var action in RegRuJson.ReadArray(item, "action_list"))
        {
            var done = RegRuItems.OutcomeOf(action);
            if (done != RegRuOutcome.Accepted)
            {
                return done;
            }
        }

        return RegRuOutcome.Accepted;
    }

    /// <summary>
    /// A period in seconds: a bare number is seconds, and the suffixes h, d and w are hours, days and weeks. An
    /// empty, unreadable or overflowing period reads as 0.
    /// </summary>
    public static int Seconds(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        var value = text.Trim();
        // Only the last character is read as the unit, in either case, so "2D" gives 2 × 86400 =
        // 172800.
        var unit = char.ToLowerInvariant(value[^1]) switch
        {
            'h' => 3600,
            'd' => 86400,
            'w' => 604800,
            _ => 1,
        };
        var digits = unit == 1 ? value : value[..^1];
        // NumberStyles.None refuses signs and spaces; the bound keeps the product in range, so
        // "600000h" (above 596523) reads as 0.
        return int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var count)
            && count <= int.MaxValue / unit
                ? count * unit
                : 0;
    }

    private static bool IsKnownType(string? type) => type is not null && KnownTypes.Contains(type, StringComparer.OrdinalIgnoreCase);

    private static RegRuZoneRecord ReadRecord(JsonElement record)
    {
        var type = (RegRuJson.ReadString(record, "rectype") ?? string.Empty).ToUpperInvariant();
        var content = RegRuJson.ReadString(record, "content");
        var priority = RegRuJson.ReadInt(record, "prio");
        if (string.IsNullOrWhiteSpace(content) || (RegRuRecordTypes.HasPriority(type) && priority is null))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableZone);
        }

        var subname = RegRuJson.ReadString(record, "subname");
        // An empty or blank subname means the apex, written "@"; a priority is kept only for types
        // that carry one.
        return new RegRuZoneRecord(type, string.IsNullOrWhiteSpace(subname) ? "@" : subname, content, RegRuRecordTypes.HasPriority(type) ? priority : null);
    }
}
