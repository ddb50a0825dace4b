namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>One domain name the registry offers, with the zones it is offered in.</summary>
/// <param name="Name">The name the registry spelled it in.</param>
/// <param name="Zones">Its zones.</param>
public sealed record RegRuSuggestion(string Name, IReadOnlyList<string> Zones);
