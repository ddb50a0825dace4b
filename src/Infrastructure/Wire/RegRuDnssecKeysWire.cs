using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>One domain's DS records, each as one text line.</summary>
internal sealed record RegRuDnssecDomainWire(
    [property: JsonPropertyName("dname")] string? Dname,
    [property: JsonPropertyName("ds_records")] IReadOnlyList<string>? Records);

/// <summary>The signing records RegRu returns for the answered domains.</summary>
internal sealed record RegRuDnssecKeysWire(
    [property: JsonPropertyName("domains")] IReadOnlyList<RegRuDnssecDomainWire>? Domains);
