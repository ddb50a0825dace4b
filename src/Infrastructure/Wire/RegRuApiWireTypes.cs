using System.Collections.Generic;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>
/// Wire payload for a REG.RU domain order. Contacts and the auth code are
/// masked when the record is printed.
/// </summary>
internal sealed record RegRuOrderWire(
    string DomainName,
    int Period,
    IReadOnlyDictionary<string, string> Contacts,
    IReadOnlyDictionary<string, string>? Nss,
    string? Authinfo)
{
    /// <summary>
    /// Because the record is sealed, this private method replaces the default member list that
    /// ToString prints. DomainName and Nss are left out of the output, and Period is the only value
    /// shown in clear.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Period = ").Append(Period);
        // Contacts is masked even when it is empty, so no keys or count appear.
        builder.Append(", Contacts = ").Append("***");
        // A null code prints as "null", so logs still show whether one was supplied.
        builder.Append(", Authinfo = ").Append(Authinfo == null ? "null" : "***");
        // Returning true makes ToString put a space before the closing brace.
        return true;
    }
}

/// <summary>
/// Wire payload for a REG.RU nameserver update.
/// </summary>
internal sealed record RegRuNameserversWire(
    IReadOnlyList<RegRuDomainRefWire> Domains,
    IReadOnlyDictionary<string, string> Nss);

/// <summary>
/// Wire payload for the REG.RU private-person (privacy) flag.
/// </summary>
internal sealed record RegRuPrivacyWire(
    IReadOnlyList<RegRuDomainRefWire> Domains,
    int PrivatePersonFlag);

/// <summary>
/// Wire payload for a REG.RU per-domain flag such as the transfer lock.
/// </summary>
internal sealed record RegRuFlagWire(
    string Dname,
    int FlagValue);

/// <summary>
/// Wire payload carrying a list of REG.RU domains.
/// </summary>
internal sealed record RegRuDomainsWire(
    IReadOnlyList<RegRuDomainRefWire> Domains);

/// <summary>
/// Per-domain reference inside the domains list.
/// </summary>
internal sealed record RegRuDomainRefWire(string Dname);

/// <summary>
/// Per-domain nameserver host wire object; the IP is serialized as <c>ns0ip</c>.
/// </summary>
internal sealed record RegRuNameserverHostWire(
    string DomainName,
    string Ns0,
    [property: System.Text.Json.Serialization.JsonPropertyName("ns0ip")] string? Ns0Ip);

/// <summary>
/// Wire payload for a REG.RU service list request.
/// </summary>
internal sealed record RegRuListWire(string Servtype);

/// <summary>
/// Wire payload for a REG.RU price request.
/// </summary>
internal sealed record RegRuPricesWire(
    int ShowRenewData,
    string Currency);
