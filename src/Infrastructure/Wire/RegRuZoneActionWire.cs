namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>
/// One zone record action, both adding and removing.
/// </summary>
internal sealed record RegRuZoneActionWire(
    string Action,
    string? Subdomain,
    string? Ipaddr,
    string? CanonicalName,
    string? MailServer,
    string? DnsServer,
    string? Text,
    string? Service,
    int? Priority,
    int? Weight,
    string? Target,
    int? Port,
    int? Flags,
    string? Tag,
    string? Value,
    string? RecordType,
    string? Content);
