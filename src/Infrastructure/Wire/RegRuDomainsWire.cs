namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>
/// Domain list for a request; the mapper always puts exactly one domain in it.
/// </summary>
internal sealed record RegRuDomainsWire(IReadOnlyList<RegRuDomainRefWire> Domains);
