using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// The DNS record jobs: the zone REG.RU keeps for a domain, listed, added to, changed and taken
/// from. Each change reads the zone first, so a change already made answers AlreadyDone and sends
/// nothing.
/// </summary>
internal sealed class RegRuZoneOperations(IRegRuApi api, RegRuCallRunner runner)
{
    /// <summary>The zone's records as the panel's, each under the zone's one time to live.</summary>
    public async Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>>(
            context.Connection,
            context.Domain.Name,
            async (connection, name) =>
            {
                var read = await api.GetZoneAsync(connection, name, ct);
                if (read.Value is not { } zone)
                {
                    return read.Outcome == RegRuOutcome.NotFound
                        ? ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.NotFound()
                        : ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Refused(
                            RegistrarRefusalReason.OperationNotAvailable);
                }

                // A record of a type the panel does not know maps to null and is left out.
                IReadOnlyList<RegistrarDnsRecord> records =
                    [.. zone.Records.Select(record => RegRuRecordMapper.ToRegistrar(record, zone.Ttl)).OfType<RegistrarDnsRecord>()];
                return ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Done(records);
            },
            ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Refused,
            ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.NotFound);

    /// <summary>Adds the record, unless the zone holds it already.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context,
        CancellationToken ct)
    {
        var record = RegRuRecordMapper.ToZone(context.Record);
        // Refused before the runner starts, so an invalid record costs no call.
        if (!record.IsValid())
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ValidationFailed);
        }

        return await OnZoneAsync(context.Connection, context.Domain.Name, ct, zone =>
            zone.Contains(record) ? null : [new RegRuZoneChange(false, record)]);
    }

    /// <summary>Replaces the record as listed with the record wanted, in one change.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context,
        CancellationToken ct)
    {
        var listed = RegRuRecordMapper.ToZone(context.Listed);
        var wanted = RegRuRecordMapper.ToZone(context.Wanted);
        if (!wanted.IsValid())
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ValidationFailed);
        }

        return await OnZoneAsync(context.Connection, context.Domain.Name, ct, zone =>
        {
            // The wanted record in place of the listed one means an earlier call went through; a
            // record updated to itself is already as wanted.
            if (zone.Contains(wanted) && (!zone.Contains(listed) || listed.IsSameRecord(wanted)))
            {
                return null;
            }

            // An empty list answers not found: there is no listed record to replace.
            return zone.Contains(listed)
                ? [new RegRuZoneChange(true, listed), new RegRuZoneChange(false, wanted)]
                : [];
        });
    }

    /// <summary>Removes the record; a record the zone does not hold is taken as removed already.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context,
        CancellationToken ct)
    {
        var record = RegRuRecordMapper.ToZone(context.Record);
        return await OnZoneAsync(context.Connection, context.Domain.Name, ct, zone =>
            zone.Contains(record) ? [new RegRuZoneChange(true, record)] : null);
    }

    /// <summary>
    /// Reads the zone and sends the changes <paramref name="plan"/> makes of it: null answers
    /// AlreadyDone and an empty list NotFound, both without a change being sent.
    /// </summary>
    private Task<OperationResult<RegistrarRefusalReason>> OnZoneAsync(
        RegistrarConnection registrar,
        string domainName,
        CancellationToken ct,
        Func<RegRuZone, IReadOnlyList<RegRuZoneChange>?> plan) =>
        runner.RunOnDomainAsync<OperationResult<RegistrarRefusalReason>>(
            registrar,
            domainName,
            async (connection, name) =>
            {
                var read = await api.GetZoneAsync(connection, name, ct);
                if (read.Value is not { } zone)
                {
                    return RegRuOutcomes.ResultForChange(read.Outcome, RegistrarRefusalReason.OperationNotAvailable);
                }

                var changes = plan(zone);
                if (changes is null)
                {
                    return OperationResult<RegistrarRefusalReason>.AlreadyDone();
                }

                if (changes.Count == 0)
                {
                    return OperationResult<RegistrarRefusalReason>.NotFound();
                }

                return RegRuOutcomes.ResultForChange(
                    await api.ChangeZoneAsync(connection, name, changes, ct),
                    RegistrarRefusalReason.CouldNotSaveRecord);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound);
}
