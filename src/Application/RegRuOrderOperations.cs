using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Microsoft.Extensions.Logging;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// Listing a name, ordering it, moving it in, and renewing it — the part of the plug-in
/// that spends money or answers a question about it.
/// </summary>
/// <remarks>
/// <para>
/// Ordering checks before it buys. A name carrying an attribute <c>REG.RU</c> has no field
/// for, a Russian zone whose contact lacks the attributes it needs, and an incomplete contact
/// are refused before any call, just as a name that does not parse is. A transfer asking for
/// WHOIS privacy is refused rather than ordered without it; a renewal with no expiry to check
/// against is refused rather than bought on faith.
/// </para>
/// <para>
/// An order REG.RU takes but whose asked settings it refuses is reported as an unexpected
/// reply after the purchase. Asking again finds the name already placed and only asks for
/// the settings once more.
/// </para>
/// </remarks>
internal sealed class RegRuOrderOperations
{
    private readonly IRegRuApi _api;
    private readonly RegRuCallRunner _runner;
    private readonly ILogger _logger;

    /// <summary>Creates the operations over the calls, the settlement, and the log.</summary>
    /// <param name="api">The calls the registrar listens on.</param>
    /// <param name="runner">The settlement of an interchange.</param>
    /// <param name="logger">Where the quiet refusals of an order are written down.</param>
    public RegRuOrderOperations(IRegRuApi api, RegRuCallRunner runner, ILogger logger)
    {
        _api = api;
        _runner = runner;
        _logger = logger;
    }

    /// <summary>Asks whether <c>context.DomainName</c> is free, and at what price.</summary>
    /// <param name="context">The name and the account.</param>
    /// <param name="ct">Cancels the wait.</param>
    public async Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context,
        CancellationToken ct)
    {
        // A name that does not parse is refused without reaching REG.RU.
        var name = RegRuDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.InvalidDomain);
        }

        return await _runner.RunAsync(
            context.Connection,
            async connection => ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Done(
                ToRegistrar(await _api.CheckAvailabilityAsync(connection, name, ct))),
            ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused);
    }

    /// <summary>Buys <c>context.DomainName</c> for <c>context.Years</c>.</summary>
    /// <param name="context">What the order carries.</param>
    /// <param name="ct">Cancels the wait.</param>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context,
        CancellationToken ct)
    {
        var name = RegRuDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.InvalidDomain);
        }

        var refusal = RefusalForOrder(
            name, context.Contact, context.RoleContacts, context.ExtendedAttributes, context.WhoisPrivacy);
        if (refusal is not null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(refusal.Value);
        }

        // The term is checked only after the name and contacts pass. Zero or a negative count of
        // years never reaches a call.
        if (context.Years < 1)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.CouldNotSaveRecord);
        }

        // An empty list takes the defaults. A given list is copied before it is checked and sent.
        IReadOnlyList<string> nameservers = context.Nameservers.Count > 0
            ? [.. context.Nameservers]
            : RegRuNameservers.Default;
        // The defaults go through the same check as a list the host gave.
        if (!RegRuNameservers.AreSendable(nameservers))
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.InvalidNameservers);
        }

        var purchase = new RegRuPurchase(
            RegRuPurchaseKind.Registration, name, context.Years,
            context.Contact, context.RoleContacts, context.ExtendedAttributes, null, nameservers);
        var switches = new RegRuOrderSwitches(context.WhoisPrivacy, context.AutoRenew);

        return await _runner.RunAsync(
            context.Connection,
            connection => PlaceAsync(
                connection, purchase, RegistrarRefusalReason.DomainAlreadyRegistered, switches, ct),
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused);
    }

    /// <summary>Moves <c>context.DomainName</c> to this account under its transfer secret.</summary>
    /// <param name="context">What the order carries.</param>
    /// <param name="ct">Cancels the wait.</param>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context,
        CancellationToken ct)
    {
        var name = RegRuDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.InvalidDomain);
        }

        // A blank or whitespace-only secret is refused before any call.
        if (string.IsNullOrWhiteSpace(context.EppCode))
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.AuthorizationRequired);
        }

        // Privacy is refused here, before the contact checks. Ordering the transfer without
        // privacy would silently drop it. That is why RefusalForOrder is asked below with privacy
        // off.
        if (context.WhoisPrivacy)
        {
            _logger.LogWarning(
                "A transfer asks for WHOIS privacy; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.CouldNotSaveRecord);
        }

        var refusal = RefusalForOrder(
            name, context.Contact, context.RoleContacts, context.ExtendedAttributes,
            whoisPrivacy: false);
        if (refusal is not null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(refusal.Value);
        }

        if (context.Years < 1)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.CouldNotSaveRecord);
        }

        // A transfer sends no nameservers and asks for no switches.
        var purchase = new RegRuPurchase(
            RegRuPurchaseKind.Transfer, name, context.Years,
            context.Contact, context.RoleContacts, context.ExtendedAttributes,
            context.EppCode, []);

        return await _runner.RunAsync(
            context.Connection,
            async connection =>
            {
                // A transfer stalled on a refused secret gets the new secret sent to it, rather
                // than a second order being placed. Only when there is nothing to replace does the
                // order go on to PlaceAsync.
                var replaced = await ReplaceRefusedAuthCodeAsync(connection, purchase, ct);

                return replaced
                       ?? await PlaceAsync(connection, purchase, RegistrarRefusalReason.TransferUnderway,
                           RegRuOrderSwitches.None, ct);
            },
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused);
    }

    /// <summary>Renews <c>context.Domain.Name</c> for <c>context.Years</c>.</summary>
    /// <param name="context">The domain and the term.</param>
    /// <param name="ct">Cancels the wait.</param>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context,
        CancellationToken ct)
    {
        // This is checked before any call, so a bad term costs no lookup.
        if (context.Years < 1)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.CouldNotSaveRecord);
        }

        return await _runner.RunOnDomainAsync(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                var domain = await _api.FindDomainAsync(connection, name, ct);
                if (domain is null)
                {
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
                }

                // This has to come before IsAlreadyRenewed. That check answers false when the
                // listing has no expiry, so without this one a renewal would be bought with
                // nothing to compare against afterwards.
                if (HoldsExpiryTheListLacks(context, domain))
                {
                    _logger.LogWarning(
                        "A renewal cannot be checked against a domain with no expiry; nothing was bought.");
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.CouldNotSaveRecord);
                }

                if (IsAlreadyRenewed(context, domain))
                {
                    return AlreadyRenewed(name.Full, domain);
                }

                // The existing listing has not shown the new term, so the renewal is bought.
                var outcome = await _api.RenewAsync(connection, name, context.Years, ct);
                if (outcome == RegRuOutcome.Accepted)
                {
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                        new RegistrarOrder(name.Full, null, false));
                }

                // The name vanished between the lookup and the renewal.
                if (outcome == RegRuOutcome.NotFound)
                {
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
                }

                // A refused renewal may still have gone through. Reading the listing again keeps a
                // repeated call from renewing twice. The listing is only trusted when it reaches
                // the full new term.
                var settled = await _api.FindDomainAsync(connection, name, ct);
                if (settled is not null && IsAlreadyRenewed(context, settled))
                {
                    _logger.LogWarning(
                        "REG.RU refused a renewal but the listed expiry shows it went through; " +
                        "it is done.");
                    return AlreadyRenewed(name.Full, settled);
                }

                return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                    RegRuOutcomes.ReasonForPurchase(
                        outcome, RegistrarRefusalReason.DomainAlreadyRegistered,
                        RegistrarRefusalReason.CouldNotSaveRecord));
            },
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound);
    }

    /// <summary>Whether <c>context.Domain.Name</c> is still this account's to hold.</summary>
    /// <param name="context">The domain.</param>
    /// <param name="ct">Cancels the wait.</param>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context,
        CancellationToken ct)
    {
        return await _runner.RunOnDomainAsync(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                var domain = await _api.FindDomainAsync(connection, name, ct);
                // Only a held name is reported settled, with its listed expiry.
                if (domain is not null && domain.IsHeld)
                {
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                        new RegistrarOrder(name.Full, domain.ExpiresAt, false));
                }

                // The transfer state is asked for even when the name is listed but not held, so
                // that a failed transfer is reported as a refusal rather than as pending.
                var transfer = await _api.GetTransferStateAsync(connection, name, ct);
                if (transfer is { } state)
                {
                    var failure = RegRuTransfers.FailureOf(state);
                    if (failure is not null)
                    {
                        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(failure.Value);
                    }
                }

                // A name that is listed but not held, or one whose transfer is underway, is
                // reported as pending with the flag set. Anything else is not found.
                return domain is not null || (transfer is { } active && RegRuTransfers.IsUnderway(active))
                    ? ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                        new RegistrarOrder(name.Full, domain?.ExpiresAt, true))
                    : ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
            },
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound);
    }

    /// <summary>Turns REG.RU's answer on a name into the host's.</summary>
    private static RegistrarAvailability ToRegistrar(RegRuAvailability availability)
    {
        // A state not handled here throws instead of being guessed as free or taken.
        return availability.State switch
        {
            RegRuAvailabilityState.Available => new RegistrarAvailability(true),
            RegRuAvailabilityState.Registered => new RegistrarAvailability(false)
                { Reason = RegistrarAvailabilityReason.Registered },
            RegRuAvailabilityState.InvalidName => new RegistrarAvailability(false)
                { Reason = RegistrarAvailabilityReason.InvalidDomain },
            RegRuAvailabilityState.Premium => new RegistrarAvailability(false)
            {
                Reason = RegistrarAvailabilityReason.Premium,
                PremiumPrice = availability.Premium is { } quote
                    ? new RegistrarPremiumPrice(quote.Currency, quote.Register, quote.Renew)
                    : null,
            },
            RegRuAvailabilityState.Reserved => new RegistrarAvailability(false)
                { Reason = RegistrarAvailabilityReason.Reserved },
            RegRuAvailabilityState.TldNotSupported => new RegistrarAvailability(false)
                { Reason = RegistrarAvailabilityReason.TldNotSupported },
            RegRuAvailabilityState.Unavailable => new RegistrarAvailability(false)
                { Reason = RegistrarAvailabilityReason.TemporarilyUnavailable },
            _ => throw new ArgumentOutOfRangeException(nameof(availability), availability.State,
                "The state is not known."),
        };
    }

    /// <summary>Which of the checks an order is not fit for REG.RU to answer stands in front.</summary>
    /// <returns>The reason that refuses the order, or <see langword="null"/> to send it.</returns>
    /// <remarks>
    /// The role contacts of a name in a Russian zone are not checked; every other zone needs
    /// them complete.
    /// </remarks>
    private RegistrarRefusalReason? RefusalForOrder(
        RegRuDomainName name,
        RegistrarContact contact,
        RegistrarRoleContacts roles,
        IReadOnlyDictionary<string, string> attributes,
        bool whoisPrivacy)
    {
        // Only these two results refuse the order. Any other result goes on to the contact checks.
        switch (RegRuExtendedAttributes.Check(name, contact, attributes))
        {
            case RegRuAttributeCheck.Unsupported:
                _logger.LogWarning(
                    "An order carries extended attributes REG.RU has no field for; nothing was ordered.");
                return RegistrarRefusalReason.CouldNotSaveRecord;

            case RegRuAttributeCheck.Incomplete:
                _logger.LogWarning(
                    "An order lacks the attributes a Russian zone needs; nothing was ordered.");
                return RegistrarRefusalReason.InvalidContact;
        }

        // A Russian zone skips the role contacts. The main contact is always required.
        if (!RegRuContactChecks.IsCompleteForPurchase(contact) ||
            (!name.IsRussianZone && !RegRuContactChecks.AreCompleteForPurchase(roles)))
        {
            _logger.LogWarning(
                "A contact of an order is incomplete; nothing was ordered.");
            return RegistrarRefusalReason.InvalidContact;
        }

        // Privacy is checked last, so that a broken contact is reported as InvalidContact first.
        if (whoisPrivacy && !RegRuWhoisPrivacy.IsOfferedFor(name, contact))
        {
            _logger.LogWarning(
                "An order asks for WHOIS privacy the domain cannot have; nothing was ordered.");
            return RegistrarRefusalReason.CouldNotSaveRecord;
        }

        return null;
    }

    /// <summary>Asks for the name and, when nothing stands there, buys it.</summary>
    /// <param name="connection">The account to reach.</param>
    /// <param name="purchase">The order and what it carries.</param>
    /// <param name="unavailable">What an order REG.RU declines alike, for a name that went meanwhile.</param>
    /// <param name="switches">The settings to ask for once the name is placed.</param>
    /// <param name="ct">Cancels the wait.</param>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> PlaceAsync(
        RegRuConnection connection,
        RegRuPurchase purchase,
        RegistrarRefusalReason unavailable,
        RegRuOrderSwitches switches,
        CancellationToken ct)
    {
        // Looking first makes a repeated order safe. A name already in the account is not bought
        // again, and only the switches are asked for once more.
        var existing = await FindExistingAsync(connection, purchase, ct);
        if (existing is not null)
        {
            return await ApplySwitchesAsync(
                connection, purchase.Domain, switches,
                ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(existing), ct);
        }

        var outcome = await _api.PurchaseAsync(connection, purchase, ct);

        if (outcome == RegRuOutcome.Accepted)
        {
            var order = new RegistrarOrder(purchase.Domain.Full, null, true);
            return await ApplySwitchesAsync(
                connection, purchase.Domain, switches,
                ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(order), ct);
        }

        // A refusal is not taken at its word. An earlier attempt may already have placed the name
        // in this account, and that counts as placed. The switches are still asked for.
        existing = await FindExistingAsync(connection, purchase, ct);
        if (existing is not null)
        {
            _logger.LogWarning(
                "REG.RU refused an order but the account already holds the domain; it counts as placed.");
            return await ApplySwitchesAsync(
                connection, purchase.Domain, switches,
                ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(existing), ct);
        }

        // When REG.RU's outcome gives no clearer reason, a transfer falls back to "underway" and a
        // registration to "could not save".
        var fallback = purchase.Kind == RegRuPurchaseKind.Transfer
            ? RegistrarRefusalReason.TransferUnderway
            : RegistrarRefusalReason.CouldNotSaveRecord;
        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
            RegRuOutcomes.ReasonForPurchase(outcome, unavailable, fallback));
    }

    /// <returns>The order <paramref name="purchase"/> names, or <see langword="null"/> when nothing stands there.</returns>
    private async Task<RegistrarOrder?> FindExistingAsync(
        RegRuConnection connection, RegRuPurchase purchase, CancellationToken ct)
    {
        var domain = await _api.FindDomainAsync(connection, purchase.Domain, ct);
        if (domain is not null)
        {
            // A listed name that is not held yet is reported with the flag set, the same way a
            // freshly accepted order is.
            return new RegistrarOrder(purchase.Domain.Full, domain.ExpiresAt, !domain.IsHeld);
        }

        // Only a transfer can stand in the account without a listing. A registration that is not
        // listed has nothing else to look for.
        if (purchase.Kind != RegRuPurchaseKind.Transfer)
        {
            return null;
        }

        var transfer = await _api.GetTransferStateAsync(connection, purchase.Domain, ct);
        return transfer is { } state && RegRuTransfers.IsUnderway(state)
            ? new RegistrarOrder(purchase.Domain.Full, null, true)
            : null;
    }

    /// <summary>Replaces the transfer secret REG.RU refused, when transferring is what the order does.</summary>
    /// <returns>The settled order, or <see langword="null"/> when there was no refused secret to replace.</returns>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>?> ReplaceRefusedAuthCodeAsync(
        RegRuConnection connection, RegRuPurchase purchase, CancellationToken ct)
    {
        var state = await _api.GetTransferStateAsync(connection, purchase.Domain, ct);
        // This acts only when REG.RU reports the secret as refused and the purchase carries a
        // secret. For a transfer, the secret is always present, because a blank one was refused
        // earlier.
        if (state != RegRuTransferState.AuthCodeError || purchase.AuthCode is not { } secret)
        {
            return null;
        }

        var replaced = await _api.SetTransferAuthCodeAsync(connection, purchase.Domain, secret, ct);
        // An accepted secret is reported as a transfer in progress with no expiry yet.
        return replaced == RegRuOutcome.Accepted
            ? ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                new RegistrarOrder(purchase.Domain.Full, null, true))
            : ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                RegRuOutcomes.ReasonForPurchase(
                    replaced, RegistrarRefusalReason.TransferUnderway,
                    RegistrarRefusalReason.TransferUnderway));
    }

    /// <summary>Asks for the asked settings on a domain REG.RU did not refuse to buy.</summary>
    /// <param name="connection">The account.</param>
    /// <param name="domain">The name the order settled.</param>
    /// <param name="switches">Which settings were asked for.</param>
    /// <param name="placed">The settled order, returned once the settings are taken.</param>
    /// <param name="ct">Cancels the wait.</param>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> ApplySwitchesAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        RegRuOrderSwitches switches,
        ValueResult<RegistrarOrder, RegistrarRefusalReason> placed,
        CancellationToken ct)
    {
        if (switches.WhoisPrivacy)
        {
            // A refused setting throws after the purchase has already happened. The host then
            // repeats the call, and PlaceAsync finds the name and asks for the switches again.
            // Privacy is asked first, so if it fails, auto-renew is not asked on that pass.
            RequireAccepted(await _api.SetWhoisPrivacyAsync(connection, domain, true, ct));
        }

        if (switches.AutoRenew)
        {
            RequireAccepted(await _api.SetAutoRenewAsync(connection, domain, true, ct));
        }

        return placed;
    }

    /// <summary>Throws when a setting just asked for was not taken.</summary>
    /// <param name="outcome">What REG.RU said to the call that asked.</param>
    private void RequireAccepted(RegRuOutcome outcome)
    {
        if (outcome == RegRuOutcome.Accepted)
        {
            return;
        }

        // The purchase itself stands. Only the settings asked for alongside it were not taken.
        _logger.LogWarning(
            "REG.RU took the order but not the switches that came with it; the host repeats the call.");
        throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.SettingsNotApplied);
    }

    /// <returns>
    /// <see langword="true"/> when the listing shows no expiry time although the host named one.
    /// </returns>
    private static bool HoldsExpiryTheListLacks(
        RegistrarRenewContext context, RegRuDomain domain)
    {
        return context.CurrentExpiresAt is not null && domain.ExpiresAt is null;
    }

    /// <returns>Whether <paramref name="domain"/> runs to at least the expiry before this term's renewal.</returns>
    private static bool IsAlreadyRenewed(RegistrarRenewContext context, RegRuDomain domain)
    {
        // Day granularity in UTC: the time of day is dropped on both sides, so a listing a few
        // hours short of the target on the same day still counts. With a current expiry on the
        // 10th of March and Years = 2, the listing must reach the 10th of March two years on. A
        // missing expiry on either side gives false, never "renewed".
        return context.CurrentExpiresAt is { } before &&
               domain.ExpiresAt is { } after &&
               after.UtcDateTime.Date >= before.UtcDateTime.AddYears(context.Years).Date;
    }

    /// <summary>The answer for a name whose renewal had already gone through.</summary>
    /// <param name="name">The name the host named.</param>
    /// <param name="domain">The listing that shows it.</param>
    private static ValueResult<RegistrarOrder, RegistrarRefusalReason> AlreadyRenewed(
        string name, RegRuDomain domain)
    {
        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(
            new RegistrarOrder(name, domain.ExpiresAt, false));
    }
}
