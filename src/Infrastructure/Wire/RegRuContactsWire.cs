using System.Text;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>The contact handles RegRu returns for the answered domains, masked when printed.</summary>
internal sealed record RegRuContactsWire(
    [property: JsonPropertyName("domains")] IReadOnlyList<RegRuDomainRefWire>? Domains,
    [property: JsonPropertyName("contacts")] IReadOnlyDictionary<string, string>? Contacts)
{
    /// <summary>
    /// This replaces the record's generated member list, so ToString prints only "Contacts = ***"
    /// and omits Domains too.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Contacts = ").Append("***");
        return true;
    }
}
