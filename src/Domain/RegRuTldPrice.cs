namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>The register and renewal price REG.RU charges for one top-level domain.</summary>
/// <param name="Tld">The top-level domain, without the dot.</param>
/// <param name="Register">The price of taking the name.</param>
/// <param name="Renew">The price of renewing it.</param>
public sealed record RegRuTldPrice(string Tld, decimal Register, decimal Renew);
