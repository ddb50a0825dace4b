using System.Net;
using System.Net.Sockets;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

// Child nameservers are offered only for domains outside the Russian zones.
public static class RegRuChildNameservers
{
    public static bool AreOfferedFor(RegRuDomainName domain) => !domain.IsRussianZone;

    /// <summary>
    /// Keeps only a strict subdomain; the leading dot rejects the domain itself and lookalikes,
    /// e.g. "badexample.com" for "example.com". Null or unnormalizable input gives null.
    /// </summary>
    public static string? NormalizeHost(RegRuDomainName domain, string? host)
    {
        var normalized = RegRuDomainName.Normalize(host);
        return normalized is not null && normalized.EndsWith("." + domain.Full, StringComparison.Ordinal)
            ? normalized
            : null;
    }

    // v4 and v6 both appear as glue; a bare hostname is not a glue record at all. All or nothing.
    public static IReadOnlyList<string>? NormalizeAddresses(IReadOnlyList<string> addresses)
    {
        // An empty list gives null, the same as an invalid entry.
        if (addresses.Count == 0) return null;
        var parsed = new List<string>();
        foreach (var raw in addresses)
        {
            if (!IPAddress.TryParse(raw.Trim(), out var ip) ||
                (ip.AddressFamily is not (AddressFamily.InterNetwork or AddressFamily.InterNetworkV6)))
                return null;
            parsed.Add(ip.ToString());
        }
        return parsed.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Only listed is normalized here, so wanted must already be in canonical form.
    /// </summary>
    public static bool SameAddresses(IReadOnlyList<string> listed, IReadOnlyList<string> wanted) =>
        NormalizeAddresses(listed) is { } normalized && normalized.SequenceEqual(wanted, StringComparer.Ordinal);
}
