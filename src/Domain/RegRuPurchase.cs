/*
 * Bundles one registrar order: its kind, parsed domain, term in years, contacts, extended
 * attributes, optional transfer auth code and optional nameservers.
 */
using System.Text;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;
public sealed record RegRuPurchase(
    RegRuPurchaseKind Kind,
    RegRuDomainName Domain,
    int Years,
    RegistrarContact Contact,
    RegistrarRoleContacts Roles,
    IReadOnlyDictionary<string, string> Attributes,
    string? AuthCode,
    IReadOnlyList<string>? Nameservers)
{
    /// <summary>
    /// Replaces the record's generated ToString body. The auth code appears only as "***" or
    /// "null", attributes and nameservers appear as counts, and Roles is left out entirely.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Kind = ").Append(Kind);
        builder.Append(", Domain = ").Append(Domain);
        builder.Append(", Years = ").Append(Years);
        builder.Append(", Contact = ").Append(Contact);
        builder.Append(", Attributes = ").Append(Attributes.Count);
        builder.Append(", AuthCode = ").Append(AuthCode is null ? "null" : "***");
        builder.Append(", Nameservers = ").Append(Nameservers?.Count ?? 0);
        return true;
    }
}
