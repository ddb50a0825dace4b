using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// Reads the price list, the name ideas and the amount of the account from REG.RU - the reads that
/// feed the catalog and the storefront search, turning what REG.RU gives into the shapes the panel
/// reads and keeping the REG.RU shapes behind them.
/// </summary>
internal sealed class RegRuCatalogOperations
{
    /// <summary>
    /// The one period, in years, the prices are given for.
    /// </summary>
    private const int PricedYears = 1;

    private readonly IRegRuApi _api;
    private readonly RegRuCallRunner _runner;

    /// <summary>
    /// Initialises the class.
    /// </summary>
    /// <param name="api">The REG.RU client.</param>
    /// <param name="runner">The call runner the reads run through.</param>
    public RegRuCatalogOperations(IRegRuApi api, RegRuCallRunner runner)
    {
        _api = api;
        _runner = runner;
    }

    /// <summary>
    /// Reads the prices REG.RU charges and gives each top-level zone its registration, renewal and
    /// transfer price.
    /// </summary>
    /// <param name="context">The acting registrar and the pricing question.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The prices, or the reason the question was not answered.</returns>
    public async Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>>
        GetTldPricingAsync(RegistrarPricingContext context, CancellationToken ct)
    {
        // Running through the runner turns an unconfigured or rejected account into a refusal
        // instead of an exception.
        return await _runner.RunAsync(
            context.Connection,
            async connection =>
            {
                var prices = await _api.GetPricesAsync(connection, ct);
                return ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.Done(
                    [.. prices.Select(ToRegistrar)]);
            },
            static reason => ValueResult<IReadOnlyList<RegistrarTldPricing>,
                RegistrarRefusalReason>.Refused(reason));
    }

    /// <summary>
    /// Asks REG.RU for free names near the question.
    /// </summary>
    /// <param name="context">The acting registrar and the question.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The ideas, or the reason the question was not answered.</returns>
    public async Task<ValueResult<IReadOnlyList<RegistrarSuggestion>, RegistrarRefusalReason>>
        GetSuggestionsAsync(RegistrarSuggestionsContext context, CancellationToken ct)
    {
        // A blank query or a limit below one answers an empty list without contacting REG.RU. This
        // happens even when no account is configured.
        if (string.IsNullOrWhiteSpace(context.Query) || context.Limit < 1)
        {
            return ValueResult<IReadOnlyList<RegistrarSuggestion>, RegistrarRefusalReason>.Done([]);
        }

        // The requested zones are gathered into a list once, before the call.
        IReadOnlyList<string> zones = [.. context.Tlds];
        return await _runner.RunAsync(
            context.Connection,
            async connection =>
            {
                // The query is trimmed only for the call; the blank check above already rejected
                // whitespace-only text.
                var suggestions = await _api.GetSuggestionsAsync(
                    connection, context.Query.Trim(), zones, ct);
                // Each suggestion expands into one name per zone; "shop" with zones "ru" and "su"
                // gives "shop.ru" and "shop.su". Names that normalise to null are dropped.
                // Duplicates are removed after normalising, and the limit applies last, so it
                // counts distinct names.
                var names = suggestions
                    .SelectMany(suggestion =>
                        suggestion.Zones.Select(zone => suggestion.Name + "." + zone))
                    .Select(RegRuDomainName.Normalize)
                    .OfType<string>()
                    .Distinct(StringComparer.Ordinal)
                    .Take(context.Limit);
                // Suggestions carry no price.
                return ValueResult<IReadOnlyList<RegistrarSuggestion>, RegistrarRefusalReason>.Done(
                    [.. names.Select(name => new RegistrarSuggestion(name, null))]);
            },
            static reason => ValueResult<IReadOnlyList<RegistrarSuggestion>,
                RegistrarRefusalReason>.Refused(reason));
    }

    /// <summary>
    /// Reads the amount the account has to spend.
    /// </summary>
    /// <param name="context">The acting registrar.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The balance, or the reason the question was not answered.</returns>
    public async Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> GetBalanceAsync(
        RegistrarBalanceContext context,
        CancellationToken ct)
    {
        return await _runner.RunAsync(
            context.Connection,
            async connection =>
            {
                // The currency is passed on as REG.RU reports it, unlike prices, which are always
                // marked in roubles.
                RegRuBalance balance = await _api.GetBalanceAsync(connection, ct);
                return ValueResult<RegistrarBalance, RegistrarRefusalReason>.Done(
                    new RegistrarBalance(balance.Currency, balance.Amount));
            },
            static reason => ValueResult<RegistrarBalance, RegistrarRefusalReason>.Refused(reason));
    }

    /// <summary>
    /// Every price is given for one year only. The transfer price reuses the renewal price.
    /// </summary>
    private static RegistrarTldPricing ToRegistrar(RegRuTldPrice price) => new(
        price.Tld,
        "RUB",
        new Dictionary<int, decimal> { [PricedYears] = price.Register },
        new Dictionary<int, decimal> { [PricedYears] = price.Renew },
        new Dictionary<int, decimal> { [PricedYears] = price.Renew });
}
