/*
 * Request body pairing a single word with a list of TLDs.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

internal sealed record RegRuSuggestWire(string Word, IReadOnlyList<string> Tlds);
