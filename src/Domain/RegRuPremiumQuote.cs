/*
 * Premium domain pricing in one currency; a registration price is always present, while Renew may
 * be null.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuPremiumQuote(string Currency, decimal Register, decimal? Renew);
