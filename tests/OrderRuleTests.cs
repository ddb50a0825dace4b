
/*
 * Tests the guard rules and answer handling of the plug-in's register, renew, transfer and
 * activity checks against a scripted fake registrar. Each test queues replies per function name on
 * the fake, calls one plug-in method, then checks the result kind and reason and often the exact
 * order of functions sent. Refusal tests also check that the fake saw no call at all, which shows
 * the rule fired locally. The builders Order, Move and Listing fill defaults so each case changes
 * only the field under test.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Tests;

/// <summary>The rules that decide an order, a renewal and a transfer's state.</summary>
public sealed class OrderRuleTests
{
    /// <summary>
    /// Error code the fake returns for a name the account does not hold; scripting it on the first
    /// listing lookup lets an order or transfer go ahead.
    /// </summary>
    private const string NotFound = "DOMAIN_NOT_FOUND";

    /// <summary>
    /// Builds a register context with a one-year term, the default contact, no role contacts, empty
    /// attributes and nameservers, and privacy and the last flag off; named arguments let each case
    /// override a single field.
    /// </summary>
    private static RegistrarRegisterContext Order(string name, IReadOnlyDictionary<string, string>? attributes = null,
        RegistrarContact? contact = null, RegistrarRoleContacts? roles = null, bool privacy = false, int years = 1,
        IReadOnlyList<string>? nameservers = null) =>
        new(Connection, name, years, contact ?? Person, roles ?? NoRoles, attributes ?? new Dictionary<string, string>(),
            nameservers ?? [], privacy, false);

    /// <summary>
    /// Transfer context for a fixed name and one-year term in which only the auth code and the
    /// privacy request vary.
    /// </summary>
    private static RegistrarTransferContext Move(string code, bool privacy = false) =>
        new(Connection, "example.com", code, 1, Person, NoRoles, new Dictionary<string, string>(), privacy);

    /// <summary>
    /// Builds a one-service listing in the given state; a null expiry leaves out the
    /// expiration_date key entirely, which is how the renewal tests model a listing with no known
    /// term.
    /// </summary>
    private static string Listing(string state, string? expires) =>
        $$"""{"services":[{"dname":"shop.com","state":"{{state}}","creation_date":"2025-01-10"{{(expires is null ? "" : $",\"expiration_date\":\"{expires}\"")}}}]}""";

    /// <summary>
    /// Each case pairs an unfit order with the reason expected, from a doubled dot through missing
    /// or mismatched zone attributes, blank contact fields, privacy on a generic zone and a
    /// zero-year term, to five nameservers.
    /// </summary>
    public static TheoryData<RegistrarRegisterContext, RegistrarRefusalReason> RefusedOrders => new()
    {
        { Order("shop..ru"), RegistrarRefusalReason.InvalidDomain },
        { Order("shop.ru"), RegistrarRefusalReason.InvalidContact },
        { Order("shop.msk.ru"), RegistrarRefusalReason.InvalidContact },
        { Order("shop.ru", new Dictionary<string, string>(RussianPerson) { ["vatid"] = "1" }), RegistrarRefusalReason.CouldNotSaveRecord },
        { Order("shop.com", RussianPerson), RegistrarRefusalReason.CouldNotSaveRecord },
        { Order("shop.com.kz", new Dictionary<string, string> { ["srvloc_state"] = "Almaty" }), RegistrarRefusalReason.InvalidContact },
        { Order("shop.com", contact: Person with { Email = " " }), RegistrarRefusalReason.InvalidContact },
        { Order("shop.com", roles: new RegistrarRoleContacts(Person with { City = "" }, null, null)), RegistrarRefusalReason.InvalidContact },
        { Order("shop.com", privacy: true), RegistrarRefusalReason.CouldNotSaveRecord },
        { Order("shop.ru", new Dictionary<string, string> { ["org_r"] = "ООО Шоп", ["kpp"] = "1" }, Person with { Organization = "Shop LLC" }),
            RegistrarRefusalReason.InvalidContact },
        { Order("shop.com", years: 0), RegistrarRefusalReason.CouldNotSaveRecord },
        { Order("shop.com", nameservers: ["a.net", "b.net", "c.net", "d.net", "e.net"]), RegistrarRefusalReason.InvalidNameservers },
    };

    [Theory]
    [MemberData(nameof(RefusedOrders))]
    public async Task An_order_unfit_for_REG_RU_is_refused_before_any_call(RegistrarRegisterContext order, RegistrarRefusalReason reason)
    {
        // A fake with nothing scripted; an empty Sent afterwards proves the refusal needed no
        // request.
        var fake = new FakeRegRu();

        var result = await Plugin(fake).RegisterAsync(order, default);

        Assert.Equal((ResultKind.Refused, reason), (result.Kind, result.Reason));
        Assert.Empty(fake.Sent);
    }

    /// <summary>
    /// An empty code is refused as needing authorization, while a present code is refused only
    /// because privacy was asked for.
    /// </summary>
    [Theory]
    [InlineData("", false, RegistrarRefusalReason.AuthorizationRequired)]
    [InlineData("Ex4mple#Code", true, RegistrarRefusalReason.CouldNotSaveRecord)]
    public async Task A_transfer_without_a_code_or_asking_for_privacy_is_refused_before_any_call(
        string code, bool privacy, RegistrarRefusalReason reason)
    {
        var fake = new FakeRegRu();

        var result = await Plugin(fake).TransferAsync(Move(code, privacy), default);

        Assert.Equal((ResultKind.Refused, reason), (result.Kind, result.Reason));
        Assert.Empty(fake.Sent);
    }

    [Theory]
    [InlineData("NOT_ENOUGH_MONEY", RegistrarRefusalReason.AccountNotFunded)]
    [InlineData("INVALID_CONTACTS", RegistrarRefusalReason.ContactDetailsRejected)]
    [InlineData("DOMAIN_ALREADY_EXISTS", RegistrarRefusalReason.DomainAlreadyRegistered)]
    [InlineData("DOMAIN_BAD_TLD", RegistrarRefusalReason.TldUnsupported)]
    [InlineData("INVALID_NSS", RegistrarRefusalReason.NameserversRejected)]
    [InlineData("DOMAIN_TOO_YOUNG", RegistrarRefusalReason.CouldNotSaveRecord)]
    [InlineData("SOMETHING_NEW", RegistrarRefusalReason.RegistrarRejected)]
    public async Task A_refused_order_gives_the_reason_its_code_names(string code, RegistrarRefusalReason reason)
    {
        // The listing lookup misses, so the plug-in goes on to domain/create, which fails with the
        // case's code.
        var fake = new FakeRegRu().Fail("service/get_info", NotFound).Fail("domain/create", code);

        var result = await Plugin(fake).RegisterAsync(Order("shop.com"), default);

        Assert.Equal((ResultKind.Refused, reason), (result.Kind, result.Reason));
        // After a failed create the plug-in reads the listing once more, so get_info appears
        // twice; an unknown code such as SOMETHING_NEW falls back to RegistrarRejected.
        Assert.Equal(["service/get_info", "domain/create", "service/get_info"], fake.Functions);
    }

    [Fact]
    public async Task A_refused_order_whose_name_the_account_then_holds_counts_as_placed()
    {
        // The first lookup misses and the second finds an active listing, so once create reports
        // the name taken, the recheck shows the account holds it and the result is AlreadyDone and
        // not pending.
        var fake = new FakeRegRu().Fail("service/get_info", NotFound).Answer("service/get_info", Listing("A", "2027-01-10"))
            .Fail("domain/create", "DOMAIN_ALREADY_EXISTS");

        var result = await Plugin(fake).RegisterAsync(Order("shop.com"), default);

        Assert.Equal(ResultKind.AlreadyDone, result.Kind);
        Assert.False(result.Value!.Pending);
    }

    [Fact]
    public async Task An_order_REG_RU_took_whose_switch_it_refused_throws_for_the_host_to_repeat()
    {
        // The create succeeds with a bill but setting the auto-renew flag fails; the plug-in
        // throws rather than report a refusal, since the name was already ordered.
        var fake = new FakeRegRu().Fail("service/get_info", NotFound).Answer("domain/create", """{"bill_id":1}""")
            .Fail("service/set_autorenew_flag", "SERVICE_OPERATIONS_DISABLED");

        // AutoRenew on is what makes the plug-in send set_autorenew_flag after the create.
        var order = Order("shop.com") with { AutoRenew = true };
        var error = await Assert.ThrowsAsync<Domain.RegRuUnexpectedReplyException>(() => Plugin(fake).RegisterAsync(order, default));

        Assert.Equal(Domain.Enums.RegRuUnexpectedKind.SettingsNotApplied, error.Kind);
    }

    [Theory]
    [InlineData("2028-01-10", "2027-01-10T09:00:00Z", ResultKind.AlreadyDone, false)]
    [InlineData(null, "2027-01-10T00:00:00Z", ResultKind.Refused, false)]
    [InlineData("2027-01-10", null, ResultKind.Done, true)]
    public async Task A_renewal_is_bought_only_when_the_listing_lacks_the_new_term(
        string? listed, string? current, ResultKind kind, bool bought)
    {
        // The listed expiry is compared with the caller's current one: a term a year beyond it
        // means the renewal already happened, a missing listed term with a known current one is
        // refused, and no current expiry leads to a purchase.
        var fake = new FakeRegRu().Answer("service/get_info", Listing("A", listed))
            .Answer("service/renew", """{"services":[{"dname":"shop.com","result":"success"}],"status":"renew_success"}""");

        var result = await Plugin(fake).RenewAsync(new RegistrarRenewContext(Connection, Named("shop.com"), 1,
            current is null ? null : DateTimeOffset.Parse(current)), default);

        Assert.Equal(kind, result.Kind);
        // Whether service/renew was sent at all shows if a renewal was bought.
        Assert.Equal(bought, fake.Functions.Contains("service/renew"));
    }

    [Theory]
    [InlineData("2027-01-10", ResultKind.Refused)]
    [InlineData("2028-01-10", ResultKind.AlreadyDone)]
    public async Task A_renewal_REG_RU_only_billed_is_settled_by_reading_the_listing_again(string after, ResultKind kind)
    {
        // Two listing replies are queued: the first is read before the renewal and the second
        // after it. A status of only_bill_created means the renewal was billed but not applied, so
        // the plug-in reads the listing again to settle it.
        var fake = new FakeRegRu().Answer("service/get_info", Listing("A", "2027-01-10")).Answer("service/get_info", Listing("A", after))
            .Answer("service/renew", """{"services":[{"dname":"shop.com","result":"success"}],"status":"only_bill_created"}""");

        var result = await Plugin(fake).RenewAsync(new RegistrarRenewContext(Connection, Named("shop.com"), 1,
            DateTimeOffset.Parse("2027-01-10T00:00:00Z")), default);

        Assert.Equal(kind, result.Kind);
        // An unchanged expiry after the reread is refused as an unfunded account, while an
        // advanced one counts as already done with no reason.
        Assert.Equal(kind == ResultKind.Refused ? RegistrarRefusalReason.AccountNotFunded : null, result.Reason);
    }

    [Theory]
    [InlineData("{}", ResultKind.Done, null)]
    [InlineData("INVALID_AUTHINFO", ResultKind.Refused, RegistrarRefusalReason.AuthCodeInvalid)]
    public async Task A_transfer_stalled_on_a_refused_code_gets_the_new_code_instead_of_a_new_order(
        string reply, ResultKind kind, RegistrarRefusalReason? reason)
    {
        // A transfer status of authinfoError means a transfer already exists and stalled on the
        // code, so the plug-in resends the code through set_new_authinfo instead of ordering
        // domain/transfer.
        var fake = new FakeRegRu()
            .Answer("domain/get_transfer_status", """{"domains":[{"dname":"example.com","status":"authinfoError"}]}""");
        // The discard lets one expression script either a success reply ("{}") or a failure
        // carrying the code.
        _ = reply == "{}" ? fake.Answer("domain/set_new_authinfo", reply) : fake.Fail("domain/set_new_authinfo", reply);

        var result = await Plugin(fake).TransferAsync(Move("Ex4mple#Code"), default);

        Assert.Equal((kind, reason), (result.Kind, result.Reason));
        Assert.Equal(["domain/get_transfer_status", "domain/set_new_authinfo"], fake.Functions);
        // The context's auth code is sent verbatim as authinfo.
        Assert.Equal("Ex4mple#Code", (string?)fake.Input("domain/set_new_authinfo")["authinfo"]);
    }

    [Theory]
    [InlineData("pendingTransfer", ResultKind.Done, null)]
    [InlineData("pendingPayment", ResultKind.Done, null)]
    [InlineData("pendingConfirmation", ResultKind.Done, null)]
    [InlineData("notAvailable", ResultKind.Done, null)]
    [InlineData("authinfoError", ResultKind.Refused, RegistrarRefusalReason.BadAuthCode)]
    [InlineData("clientTransferProhibited", ResultKind.Refused, RegistrarRefusalReason.Locked)]
    [InlineData("transferError", ResultKind.Refused, RegistrarRefusalReason.RegistryRefused)]
    [InlineData("alreadyTransfered", ResultKind.NotFound, null)]
    public async Task An_unlisted_domain_is_active_as_its_transfer_state_says(
        string state, ResultKind kind, RegistrarRefusalReason? reason)
    {
        // The listing misses, so the transfer state alone decides the result.
        var fake = new FakeRegRu().Fail("service/get_info", NotFound)
            .Answer("domain/get_transfer_status", $$"""{"domains":[{"dname":"shop.com","status":"{{state}}"}]}""");

        var result = await Plugin(fake).CheckDomainActiveAsync(On("shop.com"), default);

        Assert.Equal((kind, reason), (result.Kind, result.Reason));
        // Every Done case must be pending; the || keeps Value unread when the kind is not Done.
        Assert.True(kind != ResultKind.Done || result.Value!.Pending);
    }

    [Theory]
    [InlineData("A", false)]
    [InlineData("S", false)]
    [InlineData("N", true)]
    public async Task A_listed_domain_is_held_only_when_active_or_suspended(string state, bool pending)
    {
        // The transfer lookup fails with not-found so that the listing state alone decides; state
        // N yields a pending order.
        var fake = new FakeRegRu().Answer("service/get_info", Listing(state, "2027-01-10"))
            .Fail("domain/get_transfer_status", NotFound);

        var result = await Plugin(fake).CheckDomainActiveAsync(On("shop.com"), default);

        Assert.Equal((ResultKind.Done, pending), (result.Kind, result.Value!.Pending));
    }
}
