/*
 * Request body pairing the target domains with the zone actions to apply.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

internal sealed record RegRuZoneUpdateWire(
    IReadOnlyList<RegRuDomainRefWire> Domains,
    IReadOnlyList<RegRuZoneActionWire> ActionList);
