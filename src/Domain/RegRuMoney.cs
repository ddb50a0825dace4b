/*
 * Maps the registrar API currency code to its ISO form: a blank code or "RUR" (trimmed, any case)
 * becomes "RUB", and other codes are trimmed and uppercased.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public static class RegRuMoney
{
    public const string ApiCurrency = "RUR";

    public const string IsoCurrency = "RUB";

    public static string ToIso(string code)
    {
        return string.IsNullOrWhiteSpace(code) || string.Equals(code.Trim(), ApiCurrency, StringComparison.OrdinalIgnoreCase)
            ? IsoCurrency
            : code.Trim().ToUpperInvariant();
    }
}
