/*
 * Tests the DNS record jobs: adding, updating and deleting run only after the plugin has read the
 * zone. Each case scripts the zone listing, runs one job and checks both the result and how many
 * requests the fake received. A count of 0 means the job was refused before any call was made. A
 * count of 1 means only the listing went out, because the zone already showed the change or lacked
 * the record.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Application;

namespace Renrelia.Hostpanel.Plugins.RegRu.Tests;

/// <summary>The rules of the DNS record jobs: what they refuse, and what they find done already.</summary>
public sealed class ZoneRuleTests
{
    /// <summary>
    /// The zone lists host "WWW" in upper case with an SOA TTL of "1h", so a match against "www"
    /// must ignore case.
    /// </summary>
    private const string Zone = """{"result":"success","answer":{"domains":[{"dname":"shop.com","rrs":[{"subname":"WWW","rectype":"A","content":"192.0.2.1"}],"soa":{"ttl":"1h"}}]}}""";

    private static readonly RegistrarDnsRecord Www = new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 3600, null);
    private static readonly RegistrarDnsRecord Moved = Www with { Value = "192.0.2.2" };
    private static readonly RegistrarDnsRecord Ftp = Www with { Host = "ftp" };

    /// <summary>
    /// Each helper returns a deferred call, so every theory case runs against a plugin built on its
    /// own fake.
    /// </summary>
    private static Func<RegRuRegistrarPlugin, Task<OperationResult<RegistrarRefusalReason>>> Add(RegistrarDnsRecord record, string domain = "shop.com") =>
        plugin => plugin.AddDnsRecordAsync(new RegistrarDnsRecordContext(Connection, Named(domain), record), default);

    private static Func<RegRuRegistrarPlugin, Task<OperationResult<RegistrarRefusalReason>>> Update(RegistrarDnsRecord listed, RegistrarDnsRecord wanted) =>
        plugin => plugin.UpdateDnsRecordAsync(new RegistrarDnsRecordUpdateContext(Connection, Named("shop.com"), listed, wanted), default);

    private static Func<RegRuRegistrarPlugin, Task<OperationResult<RegistrarRefusalReason>>> Delete(RegistrarDnsRecord record) =>
        plugin => plugin.DeleteDnsRecordAsync(new RegistrarDnsRecordRemovalContext(Connection, Named("shop.com"), record), default);

    /// <summary>
    /// The MX record has no priority and the SRV value lacks a port, so both are refused unsent.
    /// "shop" is no domain name and answers NotFound with no call. Update(Moved, Www) is done
    /// because the wanted record is already present, while Update(Ftp, …) finds neither the old
    /// record nor the new one.
    /// </summary>
    public static TheoryData<Func<RegRuRegistrarPlugin, Task<OperationResult<RegistrarRefusalReason>>>, string, ResultKind, RegistrarRefusalReason?, int> Cases => new()
    {
        // A record that can't be ordered, or text that is no domain name, costs no call.
        { Add(Www with { Type = RegistrarDnsRecordType.MX }), Zone, ResultKind.Refused, RegistrarRefusalReason.ValidationFailed, 0 },
        { Add(Www with { Type = RegistrarDnsRecordType.SRV, Value = "5 sip.shop.com", Priority = 10 }), Zone, ResultKind.Refused, RegistrarRefusalReason.ValidationFailed, 0 },
        { Update(Www, Moved with { Host = " " }), Zone, ResultKind.Refused, RegistrarRefusalReason.ValidationFailed, 0 },
        { Add(Www, "shop"), Zone, ResultKind.NotFound, null, 0 },
        // A change the zone already shows sends nothing.
        { Add(Www), Zone, ResultKind.AlreadyDone, null, 1 },
        { Update(Moved, Www), Zone, ResultKind.AlreadyDone, null, 1 },
        { Update(Www, Www), Zone, ResultKind.AlreadyDone, null, 1 },
        { Delete(Ftp), Zone, ResultKind.AlreadyDone, null, 1 },
        { Update(Ftp, Ftp with { Value = "192.0.2.9" }), Zone, ResultKind.NotFound, null, 1 },
        // A zone that can't be read answers by its outcome.
        { Add(Ftp), """{"result":"error","error_code":"DOMAIN_NOT_FOUND"}""", ResultKind.NotFound, null, 1 },
        { Delete(Www), """{"result":"error","error_code":"INVALID_SERVICE_ID"}""", ResultKind.Refused, RegistrarRefusalReason.OperationNotAvailable, 1 },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public async Task A_record_job_refuses_or_finds_done_before_changing_the_zone(
        Func<RegRuRegistrarPlugin, Task<OperationResult<RegistrarRefusalReason>>> job, string zone, ResultKind kind,
        RegistrarRefusalReason? reason, int calls)
    {
        var fake = new FakeRegRu().Reply("zone/get_resource_records", zone);

        var result = await job(Plugin(fake));

        Assert.Equal((kind, reason), (result.Kind, result.Reason));
        Assert.Equal(calls, fake.Sent.Count);
    }

    /// <summary>
    /// An item can report success and still be refused through an error inside its action_list.
    /// NOT_ENOUGH_MONEY alone maps to AccountNotFunded.
    /// </summary>
    [Theory]
    [InlineData("""{"dname":"shop.com","result":"success","action_list":[{"result":"error","error_code":"CONFLICT_CNAME"}]}""", RegistrarRefusalReason.CouldNotSaveRecord)]
    [InlineData("""{"dname":"shop.com","error_code":"DOMAIN_IS_NOT_USE_REGRU_NSS"}""", RegistrarRefusalReason.CouldNotSaveRecord)]
    [InlineData("""{"dname":"shop.com","error_code":"NOT_ENOUGH_MONEY"}""", RegistrarRefusalReason.AccountNotFunded)]
    public async Task A_zone_change_REG_RU_declines_is_refused(string item, RegistrarRefusalReason reason)
    {
        // The zone listing lacks ftp, so the add goes on to zone/update_records, and that item's
        // answer decides the result.
        var fake = new FakeRegRu().Reply("zone/get_resource_records", Zone)
            .Answer("zone/update_records", $$"""{"domains":[{{item}}]}""");

        var result = await Add(Ftp)(Plugin(fake));

        Assert.Equal((ResultKind.Refused, reason), (result.Kind, result.Reason));
    }

    /// <summary>
    /// The listing job maps these codes as the record jobs' own reads do: DOMAIN_NOT_FOUND gives
    /// NotFound and INVALID_SERVICE_ID gives OperationNotAvailable.
    /// </summary>
    [Theory]
    [InlineData("DOMAIN_NOT_FOUND", ResultKind.NotFound, null)]
    [InlineData("INVALID_SERVICE_ID", ResultKind.Refused, RegistrarRefusalReason.OperationNotAvailable)]
    public async Task A_listing_that_fails_answers_by_its_outcome(string code, ResultKind kind, RegistrarRefusalReason? reason)
    {
        var result = await Plugin(new FakeRegRu().Fail("zone/get_resource_records", code)).GetDnsRecordsAsync(On("shop.com"), default);

        Assert.Equal((kind, reason), (result.Kind, result.Reason));
    }
}
