using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>The authorization code RegRu returns for a domain.</summary>
internal sealed record RegRuAuthCodeWire(
    [property: JsonPropertyName("dname")] string? Dname,
    [property: JsonPropertyName("authinfo")] string? Authinfo);
