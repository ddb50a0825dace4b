namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>
/// DomainNsParams is null when the purchase lists no nameservers.
/// </summary>
internal sealed record RegRuOrderWire(
    string DomainName,
    int Period,
    IReadOnlyDictionary<string, string> Contacts,
    IReadOnlyDictionary<string, string>? DomainNsParams = null,
    string? AuthCode = null);
