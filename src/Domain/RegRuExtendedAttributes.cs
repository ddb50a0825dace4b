/*
 * Decides which registry-specific extended attributes an order may carry and which it must carry,
 * from the domain's zone and the contact. RuleFor picks one rule. Russian zones get a person or
 * organization field set. Kazakh zones and subzones share one set. A handful of other zones come
 * from an exact-match table, and every other zone gets no rule. Check compares the supplied keys
 * against that rule, and ToWireValue reformats a birth date before it is sent.
 */
using System.Globalization;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;
public static class RegRuExtendedAttributes
{
    public const string PersonRussian = "person_r";

    public const string Passport = "passport";

    public const string BirthDate = "birth_date";

    public const string OrganizationRussian = "org_r";

    public const string TaxCode = "code";

    public const string RegistrationReason = "kpp";

    public const string StateRegistration = "ogrn";

    public const string LegalAddress = "address_r";

    public const string LegalAddressCity = "address_r_city";

    public const string UsPurpose = "RselnexusAppPurpose";

    public const string UsCategory = "RselnexusCategory";

    public const string Profession = "pro_profession";

    public const string RegistrationNumber = "idnumber";

    public const string VatNumber = "vatid";

    public const string HolderType = "registrant_type";

    public const string ServerRegion = "srvloc_state";

    public const string ServerCity = "srvloc_city";

    public const string ServerStreet = "srvloc_street";

    public const string RegistrationPurpose = "reg_purpose";

    public const string CompanyUrl = "company_url";

    public const string IndustryClassification = "ind_classification";

    public const string HumanResourceMember = "hra_name";

    public const string JobTitle = "job_title";

    public const string AdministrativeContact = "admin_type";

    private const string HostDateFormat = "yyyy-MM-dd";

    private const string RegistryDateFormat = "dd.MM.yyyy";

    /// <summary>
    /// Combined with field suffixes by PerRole, these four prefixes turn the five Cyrillic suffixes
    /// into twenty names, such as "o_first_name_r" and "b_addr_r".
    /// </summary>
    private static readonly string[] RolePrefixes = ["o", "a", "t", "b"];

    private static readonly string[] PersonRequired =
    [
        PersonRussian,
        Passport,
        BirthDate
    ];

    private static readonly string[] OrganizationRequired =
    [
        OrganizationRussian,
        TaxCode,
        LegalAddress,
        LegalAddressCity
    ];

    private static readonly string[] OrganizationOptional =
    [
        RegistrationReason,
        StateRegistration
    ];

    private static readonly string[] CyrillicFields =
    [
        "first_name_r",
        "last_name_r",
        "company_r",
        "city_r",
        "addr_r"
    ];

    private static readonly string[] SpanishFields =
    [
        "es_form_juridica",
        "es_identificacion",
        "es_tipo_identificacion"
    ];

    /// <summary>
    /// Keys are matched exactly and ordinally against Tld, so a subzone such as "com.es" does not
    /// pick up the "es" rule.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RegRuZoneRule> ZoneRules =
        new Dictionary<string, RegRuZoneRule>(StringComparer.Ordinal)
        {
            ["us"] = new([UsPurpose, UsCategory], []),
            ["pro"] = new([Profession], []),
            ["lv"] = new([], [RegistrationNumber, VatNumber, HolderType]),
            ["ro"] = new([], [RegistrationNumber, VatNumber, HolderType]),
            ["xn--80aswg"] = new(PerRole(CyrillicFields), []),
            ["xn--80asehdb"] = new(PerRole(CyrillicFields), []),
            ["jobs"] = new(
                [CompanyUrl, IndustryClassification, HumanResourceMember, JobTitle, AdministrativeContact],
                []),
            ["es"] = new(PerRole(SpanishFields), [])
        };

    private static readonly RegRuZoneRule KazakhstanRule =
        new([ServerRegion, ServerCity, ServerStreet, RegistrationPurpose], []);

    /// <summary>
    /// With no rule, an empty attribute set is Accepted and any attribute makes the check
    /// Unsupported. An unknown key is checked before completeness, so Unsupported takes precedence
    /// over Incomplete.
    /// </summary>
    public static RegRuAttributeCheck Check(RegRuDomainName domain, RegistrarContact contact,
        IReadOnlyDictionary<string, string> attributes)
    {
        var rule = RuleFor(domain, contact);

        if (rule is null)
        {
            return attributes.Count == 0
                ? RegRuAttributeCheck.Accepted
                : RegRuAttributeCheck.Unsupported;
        }

        if (attributes.Keys.Any(key => !rule.Takes(key)))
        {
            return RegRuAttributeCheck.Unsupported;
        }

        return rule.IsCompleteIn(attributes)
            ? RegRuAttributeCheck.Accepted
            : RegRuAttributeCheck.Incomplete;
    }

    /// <summary>
    /// Only the birth date is converted: "1990-05-17" becomes "17.05.1990". Text that does not
    /// match yyyy-MM-dd after trimming is returned as given, untrimmed, and so is every other
    /// attribute.
    /// </summary>
    public static string ToWireValue(string name, string value)
    {
        return name == BirthDate
            && DateOnly.TryParseExact(value.Trim(), HostDateFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.ToString(RegistryDateFormat, CultureInfo.InvariantCulture)
                : value;
    }

    public static bool IsOrganization(RegistrarContact contact)
    {
        // A contact counts as an organization only if its Organization field has visible text; a
        // blank or whitespace value counts as a person.
        return !string.IsNullOrWhiteSpace(contact.Organization);
    }

    private static RegRuZoneRule? RuleFor(RegRuDomainName domain, RegistrarContact contact)
    {
        if (domain.IsRussianZone)
        {
            // A new rule instance is built on each call, choosing between the organization and
            // person field sets.
            return IsOrganization(contact)
                ? new RegRuZoneRule(OrganizationRequired, OrganizationOptional)
                : new RegRuZoneRule(PersonRequired, []);
        }

        // Unlike the table lookup below, this branch also covers subzones, so "com.kz" gets the
        // same rule as "kz".
        if (domain.Tld == "kz" || domain.Tld.EndsWith(".kz", StringComparison.Ordinal))
        {
            return KazakhstanRule;
        }

        // Returns null for zones not in the table, which Check treats as accepting no attributes.
        return ZoneRules.GetValueOrDefault(domain.Tld);
    }

    private static string[] PerRole(string[] suffixes)
    {
        // The output is grouped by prefix: suffixes ["x", "y"] give ["o_x", "o_y", "a_x", "a_y",
        // "t_x", "t_y", "b_x", "b_y"].
        return RolePrefixes
            .SelectMany(prefix => suffixes.Select(suffix => prefix + '_' + suffix))
            .ToArray();
    }
}
