/*
 * Turns the panel's registrar requests for a REG.RU domain into IRegRuApi calls and maps the
 * replies to OperationResult or ValueResult values carrying a RegistrarRefusalReason. Each public
 * method except ListDomainsAsync checks what it can locally, then passes a lambda to
 * RegRuCallRunner.RunOnDomainAsync along with Refused and NotFound factories of the same result
 * type. The lambda receives a connection and a RegRuDomainName from the runner. Most changes read
 * the current state first, so a request that would change nothing returns AlreadyDone without a
 * write. The class keeps no state of its own beyond the injected api, runner and logger.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// The domain-administration follow-ups: nameservers, transfer cancellation, child nameservers,
/// the two account flags, contacts and lookups.
/// </summary>
internal sealed class RegRuDomainOperations(IRegRuApi api, RegRuCallRunner runner, ILogger logger)
{
    /// <summary>
    /// Reported as the registrar in the WHOIS result built by GetWhoisAsync.
    /// </summary>
    private const string RegistrarName = "REG.RU";

    public async Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context,
        CancellationToken ct)
    {
        // Names are trimmed before the check, so " ns1.example.ru " is judged and sent as
        // "ns1.example.ru". A list that fails the check is refused without any REG.RU call.
        var nameservers = context.Nameservers.Select(name => name.Trim()).ToArray();
        if (!RegRuNameservers.AreSendable(nameservers))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ValidationFailed);
        }

        return await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // Hosts under the domain itself keep the glue addresses already listed for them,
                // and all other hosts go with no addresses.
                var hosts = await WithListedAddressesAsync(connection, name, nameservers, ct);
                var outcome = await api.SetNameserversAsync(connection, name, hosts, ct);
                // ValidationFailed is the refusal reason handed to ResultForChange for this
                // change.
                return RegRuOutcomes.ResultForChange(outcome, RegistrarRefusalReason.ValidationFailed);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // A domain the account already holds (IsHeld) is refused as InvalidDomainState,
                // and its transfer state is never read.
                var held = await api.FindDomainAsync(connection, name, ct);
                if (held is { IsHeld: true })
                {
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.InvalidDomainState);
                }

                var state = await api.GetTransferStateAsync(connection, name, ct);
                // The result is NotFound only when REG.RU knows neither the domain nor a transfer
                // for it. A domain that is found but not held, with a null transfer state, still
                // goes on to the cancel call.
                if (state is null && held is null)
                {
                    return OperationResult<RegistrarRefusalReason>.NotFound();
                }

                // A completed transfer is refused here rather than sent to REG.RU.
                if (state == RegRuTransferState.AlreadyTransferred)
                {
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.InvalidDomainState);
                }

                // Any other state, null included, leads to the cancel call, with
                // InvalidDomainState as the refusal reason.
                return RegRuOutcomes.ResultForChange(
                    await api.CancelTransferAsync(connection, name, ct),
                    RegistrarRefusalReason.InvalidDomainState);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    /// <summary>A registration REG.RU rejects is taken as the host being registered already.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> CreateChildNameserverAsync(
        RegistrarChildNameserverContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // Zones without child nameservers give NotSupported before any REG.RU call.
                if (!RegRuChildNameservers.AreOfferedFor(name))
                {
                    return OperationResult<RegistrarRefusalReason>.NotSupported();
                }

                // The current list is read before the inputs are normalized. A failed read returns
                // its own outcome, with OperationNotAvailable as the reason.
                var listed = await api.GetNameserversAsync(connection, name, ct);
                if (listed.Value is null)
                {
                    return RegRuOutcomes.ResultForChange(
                        listed.Outcome,
                        RegistrarRefusalReason.OperationNotAvailable);
                }

                // A null from either normalizer means the host or the address list is unusable,
                // and the request is refused as ValidationFailed.
                var host = RegRuChildNameservers.NormalizeHost(name, context.HostName);
                var addresses = RegRuChildNameservers.NormalizeAddresses(context.IpAddresses);
                if (host is null || addresses is null)
                {
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.ValidationFailed);
                }

                // Names are compared exactly here after NormalizeHost, unlike the case-insensitive
                // match in WithListedAddressesAsync.
                var existing = listed.Value.FirstOrDefault(entry => entry.Name == host);
                // A host already listed with the same addresses is AlreadyDone. A host listed with
                // other addresses falls through to the register call.
                if (existing is not null && RegRuChildNameservers.SameAddresses(existing.Addresses, addresses))
                {
                    return OperationResult<RegistrarRefusalReason>.AlreadyDone();
                }

                var outcome = await api.RegisterNameserverAsync(connection, name, host, addresses, ct);
                // Only Rejected becomes AlreadyDone, and every other outcome goes through
                // ResultForChange.
                return outcome == RegRuOutcome.Rejected
                    ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
                    : RegRuOutcomes.ResultForChange(outcome, RegistrarRefusalReason.ValidationFailed);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    /// <summary>The host's addresses are replaced and the whole list is sent again.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> UpdateChildNameserverAsync(
        RegistrarChildNameserverContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // This method uses the same zone gate, list read and normalization as
                // CreateChildNameserverAsync.
                if (!RegRuChildNameservers.AreOfferedFor(name))
                {
                    return OperationResult<RegistrarRefusalReason>.NotSupported();
                }

                var listed = await api.GetNameserversAsync(connection, name, ct);
                if (listed.Value is null)
                {
                    return RegRuOutcomes.ResultForChange(
                        listed.Outcome,
                        RegistrarRefusalReason.OperationNotAvailable);
                }

                var host = RegRuChildNameservers.NormalizeHost(name, context.HostName);
                var addresses = RegRuChildNameservers.NormalizeAddresses(context.IpAddresses);
                if (host is null || addresses is null)
                {
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.ValidationFailed);
                }

                var existing = listed.Value.FirstOrDefault(entry => entry.Name == host);
                // Unlike creation, a host missing from the list gives NotFound instead of being
                // registered.
                if (existing is null)
                {
                    return OperationResult<RegistrarRefusalReason>.NotFound();
                }

                if (RegRuChildNameservers.SameAddresses(existing.Addresses, addresses))
                {
                    return OperationResult<RegistrarRefusalReason>.AlreadyDone();
                }

                var replaced = listed.Value
                    .Select(entry => entry.Name == host
                        ? new RegRuNameserverHost(host, addresses)
                        : entry)
                    .ToArray();
                // The change goes through SetNameserversAsync with the whole list, not through
                // RegisterNameserverAsync.
                var outcome = await api.SetNameserversAsync(connection, name, replaced, ct);
                return RegRuOutcomes.ResultForChange(outcome, RegistrarRefusalReason.ValidationFailed);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    /// <summary>
    /// With no listed address the host is removed outright; a rejected removal is taken as already done.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> DeleteChildNameserverAsync(
        RegistrarChildNameserverRemovalContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // Zones without child nameservers give NotSupported before any call, as in
                // creation.
                if (!RegRuChildNameservers.AreOfferedFor(name))
                {
                    return OperationResult<RegistrarRefusalReason>.NotSupported();
                }

                var listed = await api.GetNameserversAsync(connection, name, ct);
                if (listed.Value is null)
                {
                    return RegRuOutcomes.ResultForChange(
                        listed.Outcome,
                        RegistrarRefusalReason.OperationNotAvailable);
                }

                // Only the host comes from the request; the addresses to remove come from REG.RU's
                // own list.
                var host = RegRuChildNameservers.NormalizeHost(name, context.HostName);
                if (host is null)
                {
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.ValidationFailed);
                }

                // A host missing from the list yields no addresses, which still leads to one
                // removal call with a null address.
                var addresses = listed.Value.FirstOrDefault(entry => entry.Name == host)?.Addresses
                    ?? Array.Empty<string>();
                // The single null entry asks DeleteNameserverAsync to remove the host outright.
                // Otherwise there is one call per listed address, so a host with two addresses
                // gets two calls.
                IReadOnlyList<string?> addressesToRemove = addresses.Count == 0
                    ? [null]
                    : addresses.ToArray();
                // Calls run in list order and stop at the first outcome other than Accepted, so
                // earlier addresses may already be removed when a later call fails.
                foreach (var address in addressesToRemove)
                {
                    var outcome = await api.DeleteNameserverAsync(connection, name, host, address, ct);
                    // Rejected ends the loop as AlreadyDone, even after earlier removals in this
                    // same run.
                    if (outcome == RegRuOutcome.Rejected)
                    {
                        return OperationResult<RegistrarRefusalReason>.AlreadyDone();
                    }

                    if (outcome != RegRuOutcome.Accepted)
                    {
                        return RegRuOutcomes.ResultForChange(
                            outcome,
                            RegistrarRefusalReason.ValidationFailed);
                    }
                }

                // This is reached only when every removal call was Accepted.
                return OperationResult<RegistrarRefusalReason>.Done();
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    /// <summary>
    /// The flag is written as requested, with no read of the current setting beforehand.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
                RegRuOutcomes.ResultForChange(
                    await api.SetAutoRenewAsync(connection, name, context.Enabled, ct),
                    RegistrarRefusalReason.OperationNotAvailable),
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    /// <summary>
    /// Zones without WHOIS privacy give NotSupported, with no call.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
                !RegRuWhoisPrivacy.ExistsFor(name)
                    ? OperationResult<RegistrarRefusalReason>.NotSupported()
                    : RegRuOutcomes.ResultForChange(
                        await api.SetWhoisPrivacyAsync(connection, name, context.Enabled, ct),
                        RegistrarRefusalReason.OperationNotAvailable),
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    public async Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<ValueResult<RegistrarContact, RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // A null contact from REG.RU is reported as NotFound.
                var contact = await api.GetContactAsync(connection, name, ct);
                return contact is null
                    ? ValueResult<RegistrarContact, RegistrarRefusalReason>.NotFound()
                    : ValueResult<RegistrarContact, RegistrarRefusalReason>.Done(contact);
            },
            ValueResult<RegistrarContact, RegistrarRefusalReason>.Refused,
            ValueResult<RegistrarContact, RegistrarRefusalReason>.NotFound);

    /// <summary>
    /// Nothing is sent when the extended attributes have no REG.RU field or the contacts are incomplete.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // The attribute check comes first, so attributes with no REG.RU field are refused
                // as OperationNotAvailable even when the contacts are also incomplete.
                var check = RegRuExtendedAttributes.Check(name, context.Contact, context.ExtendedAttributes);
                if (check == RegRuAttributeCheck.Unsupported)
                {
                    logger.LogWarning(
                        "A contact change carries extended attributes REG.RU has no field for; nothing was sent.");
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.OperationNotAvailable);
                }

                // Role contacts are checked only outside the Russian zones; for those zones,
                // IsRussianZone alone satisfies the role check.
                var rolesComplete = name.IsRussianZone
                    || RegRuContactChecks.AreCompleteForPurchase(context.RoleContacts);
                // Incomplete attributes, an incomplete main contact or incomplete role contacts
                // all give IncompleteContact, and the log carries no contact data.
                if (check == RegRuAttributeCheck.Incomplete
                    || !RegRuContactChecks.IsCompleteForPurchase(context.Contact)
                    || !rolesComplete)
                {
                    logger.LogWarning("A contact change is incomplete; nothing was sent.");
                    return OperationResult<RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.IncompleteContact);
                }

                // The change carries the request's role contacts and attributes as given, even for
                // Russian zones where the roles were not checked.
                var change = new RegRuContactChange(
                    name,
                    context.Contact,
                    context.RoleContacts,
                    context.ExtendedAttributes);
                return RegRuOutcomes.ResultForChange(
                    await api.UpdateContactsAsync(connection, change, ct),
                    RegistrarRefusalReason.IncompleteContact);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);

    public async Task<ValueResult<RegistrarWhois, RegistrarRefusalReason>> GetWhoisAsync(
        RegistrarWhoisContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<ValueResult<RegistrarWhois, RegistrarRefusalReason>>(
            context.Connection,
            context.DomainName,
            async (connection, name) =>
            {
                // The contact is fetched only once the domain is found, and the absence of either
                // one gives NotFound.
                var domain = await api.FindDomainAsync(connection, name, ct);
                var contact = domain is null ? null : await api.GetContactAsync(connection, name, ct);
                if (domain is null || contact is null)
                {
                    return ValueResult<RegistrarWhois, RegistrarRefusalReason>.NotFound();
                }

                // A found domain missing either date is thrown as an unreadable reply instead of
                // being mapped to a result; the runner decides what the exception becomes.
                if (domain.CreatedAt is not { } registered || domain.ExpiresAt is not { } expires)
                {
                    throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableWhois);
                }

                return ValueResult<RegistrarWhois, RegistrarRefusalReason>.Done(new RegistrarWhois(
                    Registrar: RegistrarName,
                    RegistrantName: RegistrantName(contact),
                    RegisteredAt: registered,
                    ExpiresAt: expires));
            },
            ValueResult<RegistrarWhois, RegistrarRefusalReason>.Refused,
            ValueResult<RegistrarWhois, RegistrarRefusalReason>.NotFound);

    /// <remarks>
    /// REG.RU has no paged listing, so a cursor is refused. Only held domains are listed.
    /// </remarks>
    public async Task<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>> ListDomainsAsync(
        RegistrarDomainListContext context,
        CancellationToken ct)
    {
        // A cursor is refused before the runner is used at all.
        if (context.Cursor is not null)
        {
            return ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.OperationNotAvailable);
        }

        // RunAsync takes no domain name and only a Refused factory, because no single domain is
        // involved.
        return await runner.RunAsync<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>>(
            context.Connection,
            async connection =>
            {
                var domains = await api.ListDomainsAsync(connection, ct);
                // Domains that are not held are dropped. The name fills both arguments of
                // RegistrarDomain, and ExpiresAt passes through as REG.RU gave it.
                var listed = domains
                    .Where(domain => domain.IsHeld)
                    .Select(domain => new RegistrarListedDomain(
                        new RegistrarDomain(domain.Name, domain.Name),
                        domain.ExpiresAt))
                    .ToList();
                // A null NextCursor returns the whole list as one page.
                return ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Done(
                    new RegistrarDomainPage(listed, NextCursor: null));
            },
            ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Refused);
    }

    public async Task<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>> GetDnssecAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                var read = await api.GetDnssecAsync(connection, name, ct);
                // A read value is returned as is, even an empty list. Without one, only a NotFound
                // outcome becomes NotFound and every other outcome becomes a refusal.
                if (read.Value is { } records)
                {
                    return ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.Done(records);
                }

                return read.Outcome == RegRuOutcome.NotFound
                    ? ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.NotFound()
                    : ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.OperationNotAvailable);
            },
            ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.Refused,
            ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.NotFound);

    public async Task<OperationResult<RegistrarRefusalReason>> SetDnssecAsync(
        RegistrarDnssecContext context,
        CancellationToken ct)
    {
        // Every record must pass IsUsable before any call, or the whole set is refused. An empty
        // set passes, since All is true when there are no records.
        if (!context.Records.All(IsUsable))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.OperationNotAvailable);
        }

        return await runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                // The current records are read for comparison, and a failed read returns its
                // outcome through ResultForChange.
                var read = await api.GetDnssecAsync(connection, name, ct);
                if (read.Value is not { } current)
                {
                    return RegRuOutcomes.ResultForChange(
                        read.Outcome,
                        RegistrarRefusalReason.OperationNotAvailable);
                }

                // Sets that are equal, ignoring order and digest case, give AlreadyDone without a
                // write.
                if (SameSet(current, context.Records))
                {
                    return OperationResult<RegistrarRefusalReason>.AlreadyDone();
                }

                // The records are sent as the request gave them; only the comparison upper-cases
                // digests.
                var outcome = await api.SetDnssecAsync(connection, name, context.Records, ct);
                return RegRuOutcomes.ResultForChange(outcome, RegistrarRefusalReason.OperationNotAvailable);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);
    }

    /// <summary>Hosts under the domain keep the addresses currently listed for them.</summary>
    private async Task<IReadOnlyList<RegRuNameserverHost>> WithListedAddressesAsync(
        RegRuConnection connection,
        RegRuDomainName domain,
        IReadOnlyList<string> wanted,
        CancellationToken ct)
    {
        // The leading dot limits matches to names under the domain, compared ignoring case. For
        // example, with example.ru, "ns1.example.ru" matches but "nsexample.ru" does not.
        var suffix = "." + domain.Full;
        // When no wanted host lies under the domain, every host goes with no addresses and no read
        // is made.
        if (!wanted.Any(name => name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)))
        {
            return wanted.Select(name => new RegRuNameserverHost(
                    name,
                    Array.Empty<string>()))
                .ToArray();
        }

        // A failed read is not reported here; every host then goes with no addresses.
        var listed = await api.GetNameserversAsync(connection, domain, ct);
        var addresses = listed.Value ?? Array.Empty<RegRuNameserverHost>();
        // Each wanted name takes the addresses of the listed entry with the same name, compared
        // ignoring case. An unlisted name gets none, while a listed host outside the domain also
        // keeps its addresses.
        return wanted
            .Select(name => new RegRuNameserverHost(
                name,
                addresses.FirstOrDefault(entry =>
                    string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))?.Addresses
                    ?? Array.Empty<string>()))
            .ToArray();
    }

    /// <summary>
    /// KeyTag must fit in 16 bits (0 to 65535), Algorithm and DigestType must not be negative, and
    /// Digest must be nonempty hex in either case.
    /// </summary>
    private static bool IsUsable(RegistrarDsRecord record) =>
        record.KeyTag is >= 0 and <= 0xFFFF
        && record.Algorithm >= 0
        && record.DigestType >= 0
        && record.Digest.Length > 0 && record.Digest.All(Uri.IsHexDigit);

    /// <summary>
    /// Compares the two lists as multisets: each record becomes a key string, both key lists are
    /// sorted ordinally and compared in order, so duplicates count. For example, "12345 8 2 ab" and
    /// "12345 8 2 AB" match after upper-casing.
    /// </summary>
    private static bool SameSet(IReadOnlyList<RegistrarDsRecord> current, IReadOnlyList<RegistrarDsRecord> wanted)
    {
        static string Key(RegistrarDsRecord record) =>
            $"{record.KeyTag} {record.Algorithm} {record.DigestType} {record.Digest.ToUpperInvariant()}";

        return current.Select(Key).Order(StringComparer.Ordinal).SequenceEqual(
            wanted.Select(Key).Order(StringComparer.Ordinal),
            StringComparer.Ordinal);
    }

    /// <summary>
    /// Organizations show their organization name, or an empty string when it is null. Others show
    /// first and last name, trimmed so that a missing part leaves no stray space.
    /// </summary>
    private static string RegistrantName(RegistrarContact contact) =>
        RegRuExtendedAttributes.IsOrganization(contact)
            ? contact.Organization ?? string.Empty
            : $"{contact.FirstName} {contact.LastName}".Trim();
}
