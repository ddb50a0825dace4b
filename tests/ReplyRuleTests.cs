/*
 * Tests how the plugin reads a REG.RU reply in three layers: the HTTP status and final address,
 * the JSON envelope, and the error codes inside it. Each test scripts a FakeRegRu with a reply per
 * API path, runs one plugin call and checks the result or the exception it throws. Status checks
 * report a failure as an Unhealthy report with a reason key. Jobs such as the balance either
 * return Refused or NotFound results, or throw RegRuUnavailableException or
 * RegRuUnexpectedReplyException.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Tests;

/// <summary>How a reply is read: its HTTP side, its envelope and the error codes it carries.</summary>
public sealed class ReplyRuleTests
{
    /// <summary>
    /// A well-formed success reply, so the size and host tests fail only on the rule they test and
    /// not on the JSON.
    /// </summary>
    private const string Balance = """{"result":"success","answer":{"currency":"RUR","prepay":1}}""";

    /// <summary>
    /// Runs the balance job. The optional time provider lets the deadline test drive the plugin's
    /// clock by hand.
    /// </summary>
    private static Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> BalanceOf(FakeRegRu fake, TimeProvider? time = null) =>
        Plugin(fake, time).GetBalanceAsync(new RegistrarBalanceContext(Connection), default);

    /// <summary>
    /// A 503 or 404 carrying a success envelope still reads as unreachable, so the HTTP status is
    /// judged before the body. An HTML page on 200 is unreachable too, not a parse failure.
    /// </summary>
    [Theory]
    [InlineData("""{"result":"error","error_code":"PASSWORD_AUTH_FAILED"}""", 200, "status.credentialRefused")]
    [InlineData("""{"result":"error","error_code":"ACCESS_DENIED_FROM_IP"}""", 200, "status.addressNotAllowed")]
    [InlineData("""{"result":"error","error_code":"ACCESS_DENIED"}""", 200, "status.accountNotPermitted")]
    [InlineData("""{"result":"error","error_code":"INTERNAL_API_ERROR"}""", 200, "status.unreachable")]
    [InlineData("""{"result":"success","answer":{}}""", 503, "status.unreachable")]
    [InlineData("""{"result":"success","answer":{}}""", 404, "status.unreachable")]
    [InlineData("<html>maintenance</html>", 200, "status.unreachable")]
    public async Task The_status_names_how_the_account_check_went(string body, int status, string key)
    {
        // The status check calls the "nop" path. Its failures come back as a report, never as a
        // thrown exception.
        var report = await Plugin(new FakeRegRu().Reply("nop", body, (HttpStatusCode)status)).GetStatusAsync(default);

        Assert.Equal((PluginHealth.Unhealthy, key), (report.Health, report.ReasonKey));
    }

    [Fact]
    public async Task An_account_without_a_password_is_not_configured_and_nothing_is_sent()
    {
        // One fake is shared by all three calls, so the final empty Sent list shows that none of
        // them sent a request.
        var fake = new FakeRegRu();

        // A password of a single space counts as absent, just like the empty account name and API
        // key below.
        var report = await Plugin(fake, password: " ").GetStatusAsync(default);
        var balance = await Plugin(fake).GetBalanceAsync(new RegistrarBalanceContext(Connection with { AccountName = "" }), default);
        var test = await Plugin(fake).TestConnectionAsync(
            new RegistrarTestConnectionContext(Connection with { ApiKey = "" }), default);

        Assert.Equal("status.notConfigured", report.ReasonKey);
        Assert.Equal(RegistrarRefusalReason.Refused, balance.Reason);
        Assert.Equal(PanelConnectionOutcome.Unauthenticated, test.Outcome);
        Assert.Empty(fake.Sent);
    }

    /// <summary>
    /// USER_AUTHENTICATION_FAILED maps to AccessDenied just as the IP block does, while a service
    /// outage maps to Unreachable rather than to a denial.
    /// </summary>
    [Theory]
    [InlineData("ACCESS_DENIED_FROM_IP", PanelConnectionOutcome.AccessDenied)]
    [InlineData("USER_AUTHENTICATION_FAILED", PanelConnectionOutcome.AccessDenied)]
    [InlineData("SERVICE_UNAVAILABLE", PanelConnectionOutcome.Unreachable)]
    public async Task A_failed_connection_test_says_whether_access_was_denied(string code, PanelConnectionOutcome outcome)
    {
        var result = await Plugin(new FakeRegRu().Fail("nop", code))
            .TestConnectionAsync(new RegistrarTestConnectionContext(Connection), default);

        Assert.Equal((false, outcome), (result.IsConnected, result.Outcome));
    }

    /// <summary>
    /// A job is not told which credential failed: all three codes map to the single Refused reason,
    /// although the status check names each one.
    /// </summary>
    [Theory]
    [InlineData("PASSWORD_AUTH_FAILED")]
    [InlineData("ACCESS_DENIED_FROM_IP")]
    [InlineData("RESELLER_AUTH_FAILED")]
    public async Task A_job_on_a_refused_account_is_refused(string code)
    {
        var result = await BalanceOf(new FakeRegRu().Fail("user/get_balance", code));

        Assert.Equal((ResultKind.Refused, RegistrarRefusalReason.Refused), (result.Kind, result.Reason));
    }

    /// <summary>
    /// With an empty body the HTTP status alone picks the kind: 429 is rate limited, 500 is a
    /// server error and 408 is a timeout.
    /// </summary>
    [Theory]
    [InlineData("""{"result":"error","error_code":"IP_EXCEEDED_ALLOWED_CONNECTION_RATE"}""", 200, RegRuUnavailableKind.RateLimited)]
    [InlineData("""{"result":"error","error_code":"INTERNAL_API_ERROR"}""", 200, RegRuUnavailableKind.ServerError)]
    [InlineData("", 429, RegRuUnavailableKind.RateLimited)]
    [InlineData("", 500, RegRuUnavailableKind.ServerError)]
    [InlineData("", 408, RegRuUnavailableKind.Timeout)]
    public async Task A_rate_or_server_failure_leaves_REG_RU_unavailable(string body, int status, RegRuUnavailableKind kind)
    {
        var fake = new FakeRegRu().Reply("user/get_balance", body, (HttpStatusCode)status);

        // These failures are thrown rather than returned, unlike the refusals above.
        var error = await Assert.ThrowsAsync<RegRuUnavailableException>(() => BalanceOf(fake));

        Assert.Equal(kind, error.Kind);
    }

    /// <summary>
    /// The error code can sit on the envelope or on an item in answer.domains. An item with result
    /// "fail" and no code is read as OperationNotAvailable.
    /// </summary>
    [Theory]
    [InlineData("""{"result":"error","error_code":"DOMAIN_NOT_FOUND"}""", ResultKind.NotFound, null)]
    [InlineData("""{"result":"error","error_code":"SERVICE_OPERATIONS_DISABLED"}""", ResultKind.Refused, RegistrarRefusalReason.OperationNotPermitted)]
    [InlineData("""{"result":"error","error_code":"UNAVAILABLE_DOMAIN_ZONE"}""", ResultKind.Refused, RegistrarRefusalReason.TldUnsupported)]
    [InlineData("""{"result":"error","error_code":"DOMAIN_IS_NOT_ACTIVE"}""", ResultKind.Refused, RegistrarRefusalReason.OperationNotAvailable)]
    [InlineData("""{"result":"success","answer":{"domains":[{"dname":"shop.ru","error_code":"SERVICE_NOT_FOUND"}]}}""", ResultKind.NotFound, null)]
    [InlineData("""{"result":"success","answer":{"domains":[{"dname":"shop.ru","error_code":"ACCESS_DENIED"}]}}""", ResultKind.Refused, RegistrarRefusalReason.Refused)]
    [InlineData("""{"result":"success","answer":{"domains":[{"dname":"shop.ru","result":"fail"}]}}""", ResultKind.Refused, RegistrarRefusalReason.OperationNotAvailable)]
    public async Task A_change_answers_as_the_call_or_its_item_says(string body, ResultKind kind, RegistrarRefusalReason? reason)
    {
        var fake = new FakeRegRu().Reply("domain/update_private_person_flag", body);

        var result = await Plugin(fake).SetWhoisPrivacyAsync(new RegistrarFlagContext(Connection, Named("shop.ru"), true), default);

        Assert.Equal((kind, reason), (result.Kind, result.Reason));
    }

    [Fact]
    public async Task A_reply_slower_than_the_deadline_times_out_on_the_plugins_clock()
    {
        var time = new FakeTimeProvider();
        // Task.Delay with an infinite wait ends only when its token is cancelled. The throw after
        // it is reached only if the deadline never cancels the call.
        var fake = new FakeRegRu().Respond("user/get_balance", async (_, ct) =>
        {
            await Task.Delay(Timeout.Infinite, ct);
            throw new InvalidOperationException("The deadline did not end the call.");
        });

        var job = BalanceOf(fake, time);
        // This waits for the request to reach the fake before the clock moves, so the advance
        // falls after the deadline has started.
        SpinWait.SpinUntil(() => fake.Sent.Count == 1, TimeSpan.FromSeconds(10));
        // At 4.9 s the call is still pending, and the next 0.1 s brings it to 5.0 s, which ends
        // it. This pins the deadline to more than 4.9 s and no more than 5 s.
        time.Advance(TimeSpan.FromSeconds(4.9));
        Assert.False(job.IsCompleted);
        time.Advance(TimeSpan.FromSeconds(0.1));

        var error = await Assert.ThrowsAsync<RegRuUnavailableException>(() => job);
        Assert.Equal(RegRuUnavailableKind.Timeout, error.Kind);
    }

    [Fact]
    public async Task A_body_past_eight_mebibytes_is_refused_as_too_large()
    {
        // PadRight adds trailing spaces, so the JSON stays valid. 8 * 1024 * 1024 + 1 is 8,388,609
        // ASCII characters, one byte past 8 MiB once encoded as UTF-8.
        var fake = new FakeRegRu().Reply("user/get_balance", Balance.PadRight(8 * 1024 * 1024 + 1));

        var error = await Assert.ThrowsAsync<RegRuUnexpectedReplyException>(() => BalanceOf(fake));

        Assert.Equal(RegRuUnexpectedKind.TooLarge, error.Kind);
    }

    [Theory]
    [InlineData("https://other.test/api/regru2/user/get_balance")]
    public async Task A_reply_from_another_host_or_port_is_refused(string finalAddress)
    {
        // The reply body is valid, but its RequestMessage says the request ended at other.test, so
        // only the final address can trip WrongHost.
        var fake = new FakeRegRu().Respond("user/get_balance", (_, _) => Task.FromResult(new HttpResponseMessage
        {
            RequestMessage = new HttpRequestMessage(HttpMethod.Post, finalAddress),
            Content = new StringContent(Balance, Encoding.UTF8),
        }));

        var error = await Assert.ThrowsAsync<RegRuUnexpectedReplyException>(() => BalanceOf(fake));

        Assert.Equal(RegRuUnexpectedKind.WrongHost, error.Kind);
    }
}
