/*
 * Holds an account balance as a currency string and decimal amount.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuBalance(string Currency, decimal Amount);
