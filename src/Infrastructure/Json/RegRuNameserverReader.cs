using System.Text.Json;

using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// Reads the domains/nss/show answer: the host list the account has the name delegated to. A successful answer with
/// no hosts reads as an empty list.
/// </summary>
internal static class RegRuNameserverReader
{
    public static RegRuRead<IReadOnlyList<RegRuNameserverHost>> Read(JsonElement answer)
    {
        // One name is asked for each request, so only the first entry of "domains" is read.
        var item = RegRuItems.Single(answer, "domains");
        var outcome = RegRuItems.OutcomeOf(item);
        // Refusals come back as a value, but the unsettled codes have already thrown inside
        // OutcomeOf.
        if (outcome != RegRuOutcome.Accepted)
        {
            return RegRuRead<IReadOnlyList<RegRuNameserverHost>>.Refused(outcome);
        }

        var hosts = new List<RegRuNameserverHost>();
        // If "nss" is absent, the result is still Found, with no hosts.
        hosts.AddRange(RegRuJson.ReadArray(item, "nss").Select(ReadHost));
        return RegRuRead<IReadOnlyList<RegRuNameserverHost>>.Found(hosts);
    }

    private static RegRuNameserverHost ReadHost(JsonElement entry)
    {
        // A single entry without a host name throws, which fails the whole read rather than
        // dropping the one entry.
        var host = RegRuJson.ReadString(entry, "ns")?.Trim().ToLowerInvariant();
        return string.IsNullOrEmpty(host)
            ? throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer)
            : new RegRuNameserverHost(host, ReadAddresses(entry));
    }

    /// <summary>
    /// The host's own addresses. The member comes in two forms – a string, or an array of strings – and either may
    /// hold several addresses separated by commas; both forms are read, each address once.
    /// </summary>
    private static IReadOnlyList<string> ReadAddresses(JsonElement entry)
    {
        if (!RegRuJson.TryGet(entry, "ip", out var member))
        {
            return [];
        }

        var members = member.ValueKind == JsonValueKind.Array ? [.. member.EnumerateArray()] : new List<JsonElement> { member };
        var addresses = new List<string>();
        addresses.AddRange(members
            .Where(element => element.ValueKind == JsonValueKind.String)
            .SelectMany(element => (element.GetString() ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Distinct(StringComparer.OrdinalIgnoreCase));
        return addresses;
    }
}
