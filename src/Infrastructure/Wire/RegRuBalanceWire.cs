using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>The billing balance, in its own currency.</summary>
internal sealed record RegRuBalanceWire([property: JsonPropertyName("currency")] string? Currency);
