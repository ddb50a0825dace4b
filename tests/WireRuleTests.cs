/*
 * Tests the pure functions under the jobs, with no HTTP involved: domain name normalisation and
 * parsing, reading DS text, zone record validity and equality, TTL units, mapping contacts to form
 * fields, and writing zone changes as JSON actions. Each test feeds plain values in and compares
 * the output.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RegRu.Tests;

/// <summary>The pure rules under the jobs: names, DS text, zone records, TTL units and the wire forms.</summary>
public sealed class WireRuleTests
{
    /// <summary>
    /// Input is trimmed and lower-cased, and a Cyrillic name comes out in ASCII (punycode) form. A
    /// trailing dot, a single label, an underscore or an overlong first label returns null.
    /// </summary>
    [Theory]
    [InlineData(" Shop.RU ", "shop.ru")]
    [InlineData("пример.рф", "xn--e1afmkfd.xn--p1ai")]
    [InlineData("shop.", null)]
    [InlineData("shop", null)]
    [InlineData("bad_name.ru", null)]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa.ru", null)]
    public void A_domain_name_is_normalised_to_lower_case_ascii_or_refused(string text, string? normalised)
    {
        Assert.Equal(normalised, RegRuDomainName.Normalize(text));
    }

    [Fact]
    public void A_parsed_name_keeps_its_first_label_apart_from_the_zone()
    {
        // For "Shop.COM.kz" only the first label is split off, so the zone is the two-label
        // "com.kz".
        var name = RegRuDomainName.Parse("Shop.COM.kz")!;

        Assert.Equal(("shop", "com.kz", "shop.com.kz", false), (name.Label, name.Tld, name.Full, name.IsRussianZone));
    }

    /// <summary>
    /// The TTL and the IN/DS words may be in any case, and digest groups are joined and upper-cased
    /// ("ab cd" becomes "ABCD"). A key tag of 70000 is past the 16-bit limit of 65535. A non-hex
    /// digest, a negative algorithm or a non-DS record fails, leaving the record with tag 0 and an
    /// empty digest.
    /// </summary>
    [Theory]
    [InlineData("shop.ru. IN DS 12345 13 2 ABCD", true, 12345, "ABCD")]
    [InlineData("shop.ru. 3600 in ds 1 8 2 ab cd", true, 1, "ABCD")]
    [InlineData("shop.ru. IN DS 70000 13 2 AB", false, 0, "")]
    [InlineData("shop.ru. IN DS 1 13 2 XYZ", false, 0, "")]
    [InlineData("shop.ru. IN DS 1 -13 2 AB", false, 0, "")]
    [InlineData("shop.ru. IN A 192.0.2.1", false, 0, "")]
    public void DS_text_reads_into_a_record_or_not_at_all(string text, bool read, int keyTag, string digest)
    {
        Assert.Equal(read, RegRuDnssecReader.TryParse(text, out var record));
        Assert.Equal((keyTag, digest), (record.KeyTag, record.Digest));
    }

    /// <summary>
    /// MX needs a priority, where 0 is valid and null is not. No record may have a negative
    /// priority. SRV text must give weight, port and target, and CAA text must begin with numeric
    /// flags.
    /// </summary>
    [Theory]
    [InlineData("A", "www", "192.0.2.1", null, true)]
    [InlineData("A", "www", "192.0.2.1", -1, false)]
    [InlineData("A", " ", "192.0.2.1", null, false)]
    [InlineData("MX", "@", "mx.shop.ru", null, false)]
    [InlineData("MX", "@", "mx.shop.ru", 0, true)]
    [InlineData("SRV", "_sip._tcp", "5 5060 sip.shop.ru", 10, true)]
    [InlineData("SRV", "_sip._tcp", "5 -1 sip.shop.ru", 10, false)]
    [InlineData("CAA", "@", "0 issue \"ca.test\"", null, true)]
    [InlineData("CAA", "@", "critical issue ca.test", null, false)]
    public void A_zone_record_is_valid_with_the_parts_its_type_needs(string type, string host, string value, int? priority, bool valid)
    {
        Assert.Equal(valid, new RegRuZoneRecord(type, host, value, priority).IsValid());
    }

    /// <summary>
    /// Type and host compare without regard to case, and the A record's priority of 7 is ignored.
    /// For MX, 20 against 10 makes the records differ.
    /// </summary>
    [Theory]
    [InlineData("a", "WWW", "192.0.2.1", 7, true)]
    [InlineData("A", "www", "192.0.2.9", null, false)]
    [InlineData("MX", "www", "192.0.2.1", 20, false)]
    public void A_zone_record_is_the_same_by_type_host_value_and_a_priority_its_type_takes(
        string type, string host, string value, int? priority, bool same)
    {
        // The listed record is A www with no priority, or MX www with priority 10 in the MX case.
        var listed = new RegRuZoneRecord(type == "MX" ? "MX" : "A", "www", "192.0.2.1", type == "MX" ? 10 : null);

        Assert.Equal(same, listed.IsSameRecord(new RegRuZoneRecord(type, host, value, priority)));
    }

    /// <summary>
    /// Units h, d and w may be upper or lower case, and 2D is 2 × 86400 = 172800. 3551w is 3551 ×
    /// 604800 = 2,147,644,800, which is past int.MaxValue, so it reads as 0, the same as null,
    /// negative or "5m".
    /// </summary>
    [Theory]
    [InlineData("300", 300)]
    [InlineData("1h", 3600)]
    [InlineData("2D", 172800)]
    [InlineData("1w", 604800)]
    [InlineData("5m", 0)]
    [InlineData("-1", 0)]
    [InlineData("3551w", 0)]
    [InlineData(null, 0)]
    public void A_ttl_reads_in_seconds_from_its_unit(string? text, int seconds)
    {
        Assert.Equal(seconds, RegRuZoneReader.Seconds(text));
    }

    [Fact]
    public void A_russian_registrant_is_sent_in_its_own_form_with_the_birth_date_rewritten()
    {
        // For a .ru name the Russian person fields are filled in: the address parts are joined
        // with commas into p_addr, and the birth date is rewritten as day.month.year. No
        // international o_ fields are sent.
        var fields = RegRuContactMapper.ToFields(RegRuDomainName.Parse("shop.ru")!, Person with { Address2 = "Apt 2" },
            NoRoles, RussianPerson);

        Assert.Equal(("Ivan Petrov", "101000, Moscow, Tverskaya 1, Apt 2", "17.05.1990"),
            (fields["person"], fields["p_addr"], fields["birth_date"]));
        Assert.DoesNotContain("o_first_name", fields.Keys);
    }

    [Fact]
    public void An_international_registrant_stands_in_for_each_absent_role()
    {
        var admin = Person with { FirstName = "Anna", Organization = "Shop LLC" };

        // The owner fields come from the registrant and the admin fields from the admin. With no
        // billing or tech contact given, billing falls back to the registrant, and the tech
        // company reads "Private Person".
        var fields = RegRuContactMapper.ToFields(RegRuDomainName.Parse("shop.com")!, Person,
            new RegistrarRoleContacts(admin, null, null), new Dictionary<string, string>());

        Assert.Equal(("Ivan", "Anna", "Shop LLC", "Ivan", "Private Person"),
            (fields["o_first_name"], fields["a_first_name"], fields["a_company"], fields["b_first_name"], fields["t_company"]));
    }

    /// <summary>
    /// SRV text "5 5060 sip.shop.com" splits into weight 5, port 5060 and target, with the host
    /// sent as "service". CAA loses the quotes around its value. A removal upper-cases the type and
    /// keeps the priority for MX but drops it for TXT.
    /// </summary>
    [Theory]
    [InlineData(false, "SRV", "_sip._tcp", "5 5060 sip.shop.com", 10,
        """{"action":"add_srv","service":"_sip._tcp","priority":10,"weight":5,"target":"sip.shop.com","port":5060}""")]
    [InlineData(false, "CAA", "@", "0 issue \"ca.test\"", null,
        """{"action":"add_caa","subdomain":"@","flags":0,"tag":"issue","value":"ca.test"}""")]
    [InlineData(false, "MX", "@", "mx.shop.com", 10, """{"action":"add_mx","subdomain":"@","mail_server":"mx.shop.com","priority":10}""")]
    [InlineData(true, "mx", "@", "mx.shop.com", 10,
        """{"action":"remove_record","subdomain":"@","priority":10,"record_type":"MX","content":"mx.shop.com"}""")]
    [InlineData(true, "TXT", "@", "v=spf1 -all", 5, """{"action":"remove_record","subdomain":"@","record_type":"TXT","content":"v=spf1 -all"}""")]
    public void A_zone_change_is_sent_as_its_action(bool remove, string type, string host, string value, int? priority, string action)
    {
        var change = new RegRuZoneChange(remove, new RegRuZoneRecord(type, host, value, priority));

        Assert.Equal(action, RegRuJson.Write(RegRuWireMapper.ToAction(change)));
    }
}
