/*
 * Request body that renews the listed domains for one period.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

internal sealed record RegRuRenewWire(IReadOnlyList<RegRuDomainRefWire> Domains, int Period);
