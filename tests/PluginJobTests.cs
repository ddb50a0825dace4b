
/*
 * Runs each public job of the plug-in once against the scripted fake, through the plug-in's own
 * client, HTTP layer and reply readers, and checks both the result and the exact input_data or
 * form fields posted. Tests queue replies per function name, call one job, then read back what the
 * fake received through Input, Sent and Functions. Shared JSON constants stand for common replies:
 * an active listing, per-domain success, a successful zone change and a zone holding one www A
 * record. Jobs the plug-in does not offer are checked to send nothing.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Tests;

/// <summary>One test per job of the plug-in, through its own client, HTTP and readers.</summary>
public sealed class PluginJobTests
{
    /// <summary>
    /// One active service with creation and expiration dates, the listing most jobs start from.
    /// </summary>
    private const string Held = """{"services":[{"dname":"shop.com","state":"A","creation_date":"2025-01-10","expiration_date":"2027-01-10"}]}""";
    private const string Accepted = """{"domains":[{"dname":"shop.com","result":"success"}]}""";
    /// <summary>
    /// Zone changes report success per domain and per action, so both levels are marked success.
    /// </summary>
    private const string ZoneChanged = """{"domains":[{"dname":"shop.com","result":"success","action_list":[{"result":"success"}]}]}""";
    /// <summary>
    /// A zone with a single www A record; its SOA TTL of "1h" is read as 3600 seconds, as the "2h"
    /// to 7200 case below shows.
    /// </summary>
    private const string WwwZone = """{"domains":[{"dname":"shop.com","rrs":[{"subname":"www","rectype":"A","content":"192.0.2.1"}],"soa":{"ttl":"1h"}}]}""";

    /// <summary>
    /// Matches the WwwZone record once its TTL is read, so update and delete can find it in the
    /// zone.
    /// </summary>
    private static readonly RegistrarDnsRecord Www = new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 3600, null);

    [Fact]
    public async Task CheckAvailability_reads_a_premium_name_with_its_price()
    {
        // A premium name priced at 99000 with a renewal price of 299, in RUR.
        var fake = new FakeRegRu().Answer("domain/check",
            """{"domains":[{"dname":"vip.ru","result":"Available","is_premium":1,"price":99000,"currency":"RUR","renew_price":299}]}""");

        // The name is given in capitals to show it is lowercased before sending.
        var result = await Plugin(fake).CheckAvailabilityAsync(new RegistrarAvailabilityContext(Connection, "VIP.ru"), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // A premium name counts as unavailable with reason Premium, and the RUR currency is
        // reported as RUB.
        Assert.Equal(new RegistrarAvailability(false)
        {
            Reason = RegistrarAvailabilityReason.Premium, PremiumPrice = new RegistrarPremiumPrice("RUB", 99000, 299),
        }, result.Value);
        Assert.Equal("vip.ru", (string?)fake.Input("domain/check")["domains"]![0]!["dname"]);
    }

    [Fact]
    public async Task Register_orders_the_name_then_asks_for_auto_renewal()
    {
        // The listing misses, the create returns a bill and the auto-renew flag is then set, in
        // that order.
        var fake = new FakeRegRu().Fail("service/get_info", "DOMAIN_NOT_FOUND")
            .Answer("domain/create", """{"bill_id":7}""").Answer("service/set_autorenew_flag", "{}");

        // Two-year term with two nameservers, privacy off and auto-renew on.
        var result = await Plugin(fake).RegisterAsync(new RegistrarRegisterContext(Connection, "shop.com", 2, Person,
            NoRoles, new Dictionary<string, string>(), ["ns1.hosting.net", "ns2.hosting.net"], false, true), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // A fresh order has no expiry yet and is pending.
        Assert.Equal(new RegistrarOrder("shop.com", null, true), result.Value);
        Assert.Equal(["service/get_info", "domain/create", "service/set_autorenew_flag"], fake.Functions);
        var order = fake.Input("domain/create");
        Assert.Equal(2, (int?)order["period"]);
        Assert.Equal("Ivan", (string?)order["contacts"]!["a_first_name"]);
        // Nameservers are numbered from ns0, so the second one lands under ns1.
        Assert.Equal("ns2.hosting.net", (string?)order["nss"]!["ns1"]);
        // Auto-renew on is sent as 1.
        Assert.Equal(1, (int?)fake.Input("service/set_autorenew_flag")["flag_value"]);
    }

    [Fact]
    public async Task Transfer_orders_the_move_under_the_auth_code()
    {
        // No transfer and no listing exist, so a new transfer order is placed and billed.
        var fake = new FakeRegRu().Fail("domain/get_transfer_status", "DOMAIN_NOT_FOUND")
            .Fail("service/get_info", "DOMAIN_NOT_FOUND").Answer("domain/transfer", """{"bill_id":8}""");

        var result = await Plugin(fake).TransferAsync(new RegistrarTransferContext(Connection, "example.com", "Ex4mple#Code", 1,
            Person, NoRoles, new Dictionary<string, string>(), false), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // A placed transfer is pending until the move completes.
        Assert.True(result.Value!.Pending);
        Assert.Equal("Ex4mple#Code", (string?)fake.Input("domain/transfer")["authinfo"]);
        // With no nameservers given, nss is left out of the transfer input.
        Assert.Null(fake.Input("domain/transfer")["nss"]);
    }

    [Fact]
    public async Task Renew_buys_the_term_the_listing_lacks()
    {
        var fake = new FakeRegRu().Answer("service/get_info", Held)
            .Answer("service/renew", """{"services":[{"dname":"shop.com","result":"success"}],"status":"renew_success"}""");

        // The caller's expiry equals the listed one, so the term is missing and one year is
        // bought.
        var result = await Plugin(fake).RenewAsync(
            new RegistrarRenewContext(Connection, Named("shop.com"), 1, DateTimeOffset.Parse("2027-01-10T00:00:00Z")), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        Assert.Equal(1, (int?)fake.Input("service/renew")["period"]);
    }

    [Fact]
    public async Task CheckDomainActive_reports_a_held_domain_with_its_expiry()
    {
        var fake = new FakeRegRu().Answer("service/get_info", Held);

        var result = await Plugin(fake).CheckDomainActiveAsync(On("shop.com"), default);

        // The listed expiration date is read as midnight UTC, and an active state is not pending.
        Assert.Equal(new RegistrarOrder("shop.com", DateTimeOffset.Parse("2027-01-10T00:00:00Z"), false), result.Value);
    }

    [Fact]
    public async Task CancelTransfer_cancels_a_pending_transfer()
    {
        // The name is not listed and its transfer is still pending, so the plug-in sends the
        // cancel with the name.
        var fake = new FakeRegRu().Fail("service/get_info", "DOMAIN_NOT_FOUND")
            .Answer("domain/get_transfer_status", """{"domains":[{"dname":"example.com","status":"pendingTransfer"}]}""")
            .Answer("domain/cancel_transfer", "{}");

        var result = await Plugin(fake).CancelTransferAsync(On("example.com"), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        Assert.Equal("example.com", (string?)fake.Input("domain/cancel_transfer")["dname"]);
    }

    [Fact]
    public async Task InitiateOutgoingTransfer_is_not_supported_and_sends_nothing()
    {
        // A fake with nothing scripted shows the unsupported job sends no request.
        var fake = new FakeRegRu();

        Assert.Equal(ResultKind.NotSupported, (await Plugin(fake).InitiateOutgoingTransferAsync(On("shop.com"), default)).Kind);
        Assert.Empty(fake.Sent);
    }

    [Fact]
    public async Task GetEppCode_is_not_supported_and_sends_nothing()
    {
        var fake = new FakeRegRu();

        Assert.Equal(ResultKind.NotSupported, (await Plugin(fake).GetEppCodeAsync(On("shop.com"), default)).Kind);
        Assert.Empty(fake.Sent);
    }

    [Fact]
    public async Task SetRegistrarLock_is_not_supported_and_sends_nothing()
    {
        var fake = new FakeRegRu();

        // A lock request is turned down as unsupported before any request.
        var result = await Plugin(fake).SetRegistrarLockAsync(new RegistrarFlagContext(Connection, Named("shop.com"), true), default);

        Assert.Equal(ResultKind.NotSupported, result.Kind);
        Assert.Empty(fake.Sent);
    }

    [Fact]
    public async Task SetNameservers_keeps_the_listed_addresses_of_a_host_under_the_domain()
    {
        // The current list has ns1.shop.com with a glue address; the new list names it with spaces
        // and adds a host outside the domain.
        var fake = new FakeRegRu()
            .Answer("domain/get_nss", """{"domains":[{"dname":"shop.com","nss":[{"ns":"ns1.shop.com","ip":"192.0.2.1"}]}]}""")
            .Answer("domain/update_nss", Accepted);

        var result = await Plugin(fake).SetNameserversAsync(
            new RegistrarNameserversContext(Connection, Named("shop.com"), [" ns1.shop.com ", "ns2.hosting.net"]), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // The padded name is trimmed and keeps its listed address, while the outside host is sent
        // with no address.
        Assert.Equal("""{"ns0":"ns1.shop.com","ns0ip":"192.0.2.1","ns1":"ns2.hosting.net"}""",
            fake.Input("domain/update_nss")["nss"]!.ToJsonString());
    }

    [Fact]
    public async Task SetAutoRenew_sends_the_flag()
    {
        var fake = new FakeRegRu().Answer("service/set_autorenew_flag", "{}");

        var result = await Plugin(fake).SetAutoRenewAsync(new RegistrarFlagContext(Connection, Named("shop.com"), false), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // Turning auto-renew off is sent as 0.
        Assert.Equal(0, (int?)fake.Input("service/set_autorenew_flag")["flag_value"]);
    }

    [Fact]
    public async Task SetWhoisPrivacy_sends_the_private_person_flag_for_a_russian_zone()
    {
        // A .ru name takes the private person flag for WHOIS privacy.
        var fake = new FakeRegRu().Answer("domain/update_private_person_flag", """{"domains":[{"dname":"shop.ru","result":"success"}]}""");

        var result = await Plugin(fake).SetWhoisPrivacyAsync(new RegistrarFlagContext(Connection, Named("shop.ru"), true), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // Privacy on is sent as 1.
        Assert.Equal(1, (int?)fake.Input("domain/update_private_person_flag")["private_person_flag"]);
    }

    [Fact]
    public async Task CreateChildNameserver_registers_the_host_with_its_addresses()
    {
        // The domain has no nameservers yet, so the host is new.
        var fake = new FakeRegRu().Answer("domain/get_nss", """{"domains":[{"dname":"shop.com","nss":[]}]}""")
            .Answer("domain/register_ns", """{"resp":{"status":"success"}}""");

        // The host comes in capitals with its IPv6 address first.
        var result = await Plugin(fake).CreateChildNameserverAsync(new RegistrarChildNameserverContext(Connection,
            Named("shop.com"), "NS1.shop.com", ["2001:db8::1", "192.0.2.1"]), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // The host is lowercased and its addresses are joined with a comma, the IPv4 one first.
        Assert.Equal("""{"domain_name":"shop.com","ns0":"ns1.shop.com","ns0ip":"192.0.2.1,2001:db8::1"}""",
            fake.Input("domain/register_ns").ToJsonString());
    }

    [Fact]
    public async Task UpdateChildNameserver_sends_the_whole_list_with_the_host_changed()
    {
        // The child host is second in the current list, after a host outside the domain.
        var fake = new FakeRegRu()
            .Answer("domain/get_nss", """{"domains":[{"dname":"shop.com","nss":[{"ns":"ns2.hosting.net"},{"ns":"ns1.shop.com","ip":"192.0.2.1"}]}]}""")
            .Answer("domain/update_nss", Accepted);

        var result = await Plugin(fake).UpdateChildNameserverAsync(
            new RegistrarChildNameserverContext(Connection, Named("shop.com"), "ns1.shop.com", ["192.0.2.9"]), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // The whole list is sent back in the same order with only the host's address replaced.
        Assert.Equal("""{"ns0":"ns2.hosting.net","ns1":"ns1.shop.com","ns1ip":"192.0.2.9"}""",
            fake.Input("domain/update_nss")["nss"]!.ToJsonString());
    }

    [Fact]
    public async Task DeleteChildNameserver_removes_each_listed_address()
    {
        // The host holds two addresses in one comma-joined field.
        var fake = new FakeRegRu()
            .Answer("domain/get_nss", """{"domains":[{"dname":"shop.com","nss":[{"ns":"ns1.shop.com","ip":"192.0.2.1,192.0.2.2"}]}]}""")
            .Answer("domain/delete_ns", """{"resp":{"status":"success"}}""");

        var result = await Plugin(fake).DeleteChildNameserverAsync(
            new RegistrarChildNameserverRemovalContext(Connection, Named("shop.com"), "ns1.shop.com"), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // One delete_ns call is sent per address, in listed order.
        Assert.Equal(["192.0.2.1", "192.0.2.2"],
            fake.Sent.Where(call => call.Function == "domain/delete_ns").Select(call => (string?)call.Input!["ns0ip"]));
    }

    [Fact]
    public async Task GetContact_reads_the_russian_form()
    {
        // The Russian form holds the whole name in one person field along with single address,
        // city and country fields.
        var fake = new FakeRegRu().Answer("service/get_details",
            """{"services":[{"dname":"shop.ru","details":{"person":"Ivan Petrov","e_mail":"ivan@example.org","phone":"+7.4951234567","p_addr":"Tverskaya 1","p_addr_city":"Moscow","country":"RU"}}]}""");

        var result = await Plugin(fake).GetContactAsync(On("shop.ru"), default);

        // The person field is split into first and last names at the space.
        Assert.Equal(new RegistrarContact("Ivan", "Petrov", null, "ivan@example.org", "+7.4951234567", "Tverskaya 1", null,
            "Moscow", "", "", "RU"), result.Value);
    }

    [Fact]
    public async Task SetContact_sends_every_role_of_an_international_domain()
    {
        // No role contacts and no organization are given, so every role is filled from the main
        // contact.
        var fake = new FakeRegRu().Answer("domain/update_contacts", Accepted);

        var result = await Plugin(fake).SetContactAsync(new RegistrarContactContext(Connection, Named("shop.com"), Person,
            NoRoles, new Dictionary<string, string>()), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        var contacts = fake.Input("domain/update_contacts")["contacts"]!;
        // A contact with no organization is sent with "Private Person" as the company.
        Assert.Equal("Private Person", (string?)contacts["b_company"]);
        Assert.Equal("ivan@example.org", (string?)contacts["t_email"]);
    }

    [Fact]
    public async Task GetDnsRecords_lists_the_known_types_under_the_zone_ttl()
    {
        // The zone holds an A, an MX with an empty subname and priority "10", and a PTR, under an
        // SOA TTL of "2h".
        var fake = new FakeRegRu().Answer("zone/get_resource_records",
            """{"domains":[{"dname":"shop.com","rrs":[{"subname":"www","rectype":"A","content":"192.0.2.1"},{"subname":"","rectype":"MX","content":"mx.shop.com","prio":"10"},{"subname":"x","rectype":"PTR","content":"y"}],"soa":{"ttl":"2h"}}]}""");

        var result = await Plugin(fake).GetDnsRecordsAsync(On("shop.com"), default);

        // The PTR is dropped as an unknown type, the empty subname becomes "@", the priority is
        // read as 10, and every record takes the zone TTL of 7200 seconds.
        Assert.Equal([Www with { Ttl = 7200 }, new(null, RegistrarDnsRecordType.MX, "@", "mx.shop.com", 7200, 10)], result.Value!);
    }

    [Fact]
    public async Task AddDnsRecord_adds_a_record_the_zone_lacks()
    {
        var fake = new FakeRegRu().Answer("zone/get_resource_records", """{"domains":[{"dname":"shop.com","rrs":[]}]}""")
            .Answer("zone/update_records", ZoneChanged);

        var result = await Plugin(fake).AddDnsRecordAsync(new RegistrarDnsRecordContext(Connection, Named("shop.com"), Www), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // An A record is sent as an add_alias action carrying only subdomain and ipaddr, with no
        // TTL.
        Assert.Equal("""[{"action":"add_alias","subdomain":"www","ipaddr":"192.0.2.1"}]""",
            fake.Input("zone/update_records")["action_list"]!.ToJsonString());
    }

    [Fact]
    public async Task UpdateDnsRecord_removes_and_adds_in_one_change()
    {
        // The old record must be found in the zone before it can be replaced.
        var fake = new FakeRegRu().Answer("zone/get_resource_records", WwwZone).Answer("zone/update_records", ZoneChanged);

        var result = await Plugin(fake).UpdateDnsRecordAsync(new RegistrarDnsRecordUpdateContext(Connection, Named("shop.com"),
            Www, Www with { Value = "192.0.2.2" }), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // One update_records call carries the removal of the old value and then the addition of
        // the new one.
        Assert.Equal(
            """[{"action":"remove_record","subdomain":"www","record_type":"A","content":"192.0.2.1"},{"action":"add_alias","subdomain":"www","ipaddr":"192.0.2.2"}]""",
            fake.Input("zone/update_records")["action_list"]!.ToJsonString());
    }

    [Fact]
    public async Task DeleteDnsRecord_removes_a_held_record()
    {
        // The record must be held in the zone, or there is nothing to remove.
        var fake = new FakeRegRu().Answer("zone/get_resource_records", WwwZone).Answer("zone/update_records", ZoneChanged);

        var result = await Plugin(fake).DeleteDnsRecordAsync(new RegistrarDnsRecordRemovalContext(Connection, Named("shop.com"), Www), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        Assert.Equal("remove_record", (string?)fake.Input("zone/update_records")["action_list"]![0]!["action"]);
    }

    [Fact]
    public async Task GetTldPricing_keeps_the_zones_sold_for_one_year()
    {
        // The price list has ru, an entry keyed with leading underscores, and kz with a minimum
        // term of two years.
        var fake = new FakeRegRu().Answer("domain/get_prices",
            """{"currency":"RUR","prices":{"ru":{"reg_price":199,"renew_price":"299","reg_min_period":1,"reg_max_period":10},"__idn.xn--p1ai":{"reg_price":1,"renew_price":1,"reg_min_period":1,"reg_max_period":1},"kz":{"reg_price":2900,"renew_price":2900,"reg_min_period":2,"reg_max_period":2}}}""");

        var result = await Plugin(fake).GetTldPricingAsync(new RegistrarPricingContext(Connection), default);

        // Only ru is kept: kz cannot be bought for one year, and the underscored entry is dropped
        // too.
        var ru = Assert.Single(result.Value!);
        // A renewal price given as the string "299" is still read, and transfer is priced at the
        // renewal price.
        Assert.Equal(("ru", "RUB", 199m, 299m, 299m), (ru.Tld, ru.Currency, ru.Register[1], ru.Renew[1], ru.Transfer[1]));
        // The request asks for renewal data in RUR.
        Assert.Equal("""{"show_renew_data":1,"currency":"RUR"}""", fake.Input("domain/get_prices").ToJsonString());
    }

    [Fact]
    public async Task ListDomains_lists_only_held_domains()
    {
        // Three services in states A, N and D, of which only the first has an expiry.
        var fake = new FakeRegRu().Answer("service/get_list",
            """{"services":[{"dname":"shop.com","state":"A","expiration_date":"2027-01-10"},{"dname":"new.ru","state":"N"},{"dname":"gone.ru","state":"D"}]}""");

        var result = await Plugin(fake).ListDomainsAsync(new RegistrarDomainListContext(Connection, null), default);

        // Only the active service is listed, with its expiry at midnight UTC.
        var listed = Assert.Single(result.Value!.Domains);
        Assert.Equal(new RegistrarListedDomain(Named("shop.com"), DateTimeOffset.Parse("2027-01-10T00:00:00Z")), listed);
    }

    [Fact]
    public async Task TestConnection_posts_the_credentials_to_nop()
    {
        // The nop function needs no input and only proves that the credentials are accepted.
        var fake = new FakeRegRu().Answer("nop", "{}");

        var result = await Plugin(fake).TestConnectionAsync(new RegistrarTestConnectionContext(Connection), default);

        Assert.True(result.IsConnected);
        var call = Assert.Single(fake.Sent);
        // Credentials and output format go as form fields, with no input_data field for nop.
        Assert.Equal(("reseller", "secret", "json"), (call.Form["username"], call.Form["password"], call.Form["output_format"]));
        Assert.False(call.Form.ContainsKey("input_data"));
    }

    [Fact]
    public async Task GetWhois_joins_the_listing_and_the_registrant()
    {
        // The listing supplies the dates, and the details supply the registrant's names and
        // company.
        var fake = new FakeRegRu().Answer("service/get_info", Held).Answer("service/get_details",
            """{"services":[{"dname":"shop.com","details":{"o_first_name":"Anna","o_last_name":"Smirnova","o_company":"Shop LLC"}}]}""");

        var result = await Plugin(fake).GetWhoisAsync(new RegistrarWhoisContext(Connection, "shop.com"), default);

        // The company is preferred over the personal names, and the registrar name is fixed.
        Assert.Equal(new RegistrarWhois("REG.RU", "Shop LLC", DateTimeOffset.Parse("2025-01-10T00:00:00Z"),
            DateTimeOffset.Parse("2027-01-10T00:00:00Z")), result.Value);
    }

    [Fact]
    public async Task GetDnssec_reads_the_records_of_a_signed_domain()
    {
        // Records are read only because the status says signing is enabled.
        var fake = new FakeRegRu().Answer("dnssec/get_status", """{"domains":[{"dname":"shop.com","status":"enabled"}]}""")
            .Answer("dnssec/get_records", """{"domains":[{"dname":"shop.com","records":[{"DS":"shop.com. IN DS 12345 13 2 abcd"}]}]}""");

        var result = await Plugin(fake).GetDnssecAsync(On("shop.com"), default);

        // The DS text yields key tag 12345, algorithm 13, digest type 2 and the digest in upper
        // case.
        Assert.Equal([new RegistrarDsRecord(12345, 13, 2, "ABCD")], result.Value!);
    }

    [Fact]
    public async Task SetDnssec_sends_the_wanted_set_as_ds_text()
    {
        // Signing is currently disabled, and one DS record is wanted.
        var fake = new FakeRegRu().Answer("dnssec/get_status", """{"domains":[{"dname":"shop.com","status":"disabled"}]}""")
            .Answer("dnssec/add_keys", Accepted);

        var result = await Plugin(fake).SetDnssecAsync(new RegistrarDnssecContext(Connection, Named("shop.com"),
            [new RegistrarDsRecord(12345, 13, 2, "ABCD")]), default);

        Assert.Equal(ResultKind.Done, result.Kind);
        // Each DS record is written as zone-file text under the fully qualified name with a
        // trailing dot.
        Assert.Equal("""{"domains":[{"dname":"shop.com","ds_records":["shop.com. IN DS 12345 13 2 ABCD"]}]}""",
            fake.Input("dnssec/add_keys").ToJsonString());
    }

    [Fact]
    public async Task GetSuggestions_expands_each_name_into_its_free_zones_up_to_the_limit()
    {
        var fake = new FakeRegRu().Answer("domain/get_suggest",
            """{"suggestions":[{"name":"shop","avail_in":["ru","com"]},{"name":"myshop","avail_in":["ru"]}]}""");

        // The word is padded with spaces, two zones are asked for and the limit is two.
        var result = await Plugin(fake).GetSuggestionsAsync(new RegistrarSuggestionsContext(Connection, " shop ", ["ru", "com"], 2), default);

        // The first name expands to its two free zones, which reach the limit, so myshop.ru is
        // left out.
        Assert.Equal(["shop.ru", "shop.com"], result.Value!.Select(suggestion => suggestion.Name));
        // The word is trimmed and the zones are passed through as given.
        Assert.Equal("""{"word":"shop","tlds":["ru","com"]}""", fake.Input("domain/get_suggest").ToJsonString());
    }

    [Fact]
    public async Task GetBalance_reads_the_prepaid_amount_in_roubles()
    {
        // The prepaid amount comes as a string in RUR.
        var fake = new FakeRegRu().Answer("user/get_balance", """{"currency":"RUR","prepay":"1500.50"}""");

        var result = await Plugin(fake).GetBalanceAsync(new RegistrarBalanceContext(Connection), default);

        // The string is read as a decimal, and RUR is reported as RUB.
        Assert.Equal(new RegistrarBalance("RUB", 1500.50m), result.Value);
    }

    [Fact]
    public async Task GetStatus_checks_the_plugins_own_settings()
    {
        // The status check takes no context, so it must use the plug-in's own settings.
        var fake = new FakeRegRu().Answer("nop", "{}");

        var report = await Plugin(fake).GetStatusAsync(default);

        Assert.Equal((PluginHealth.Healthy, "status.connected"), (report.Health, report.ReasonKey));
        // A single nop call carrying the configured password shows the check used those settings.
        Assert.Equal("secret", Assert.Single(fake.Sent).Form["password"]);
    }
}
