/*
 * Builds the flat name-to-value field set RegRu expects for a domain's contacts. ToFields chooses
 * by domain.IsRussianZone. For international zones it writes four prefixed role blocks from the
 * registrant and role contacts. For Russian zones it writes one unprefixed registrant block with
 * either org or person. Extended attributes are written last through
 * RegRuExtendedAttributes.ToWireValue, so one named like a contact field replaces it. Every write
 * goes through Put, which drops null or blank values and trims the rest.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>The RegRu contact fields a domain registration or an owner change carries.</summary>
internal static class RegRuContactMapper
{
    /// <summary>
    /// Used only when Organization is null; an empty or blank Organization passes the null check
    /// and Put then omits the company field.
    /// </summary>
    public const string PrivatePersonCompany = "Private Person";

    /// <summary>
    /// Order must match the contacts array in ToInternational: registrant first, then admin,
    /// technical and billing.
    /// </summary>
    private static readonly string[] RolePrefixes = ["o", "a", "t", "b"];

    /// <summary>
    /// The fields for one registration: the registrant plus its administrative, technical, and billing contacts for
    /// an international TLD, the registrant's own for a Russian one, with its extended data on top of either.
    /// </summary>
    public static Dictionary<string, string> ToFields(
        RegRuDomainName domain,
        RegistrarContact registrant,
        RegistrarRoleContacts roles,
        IReadOnlyDictionary<string, string> attributes) => domain.IsRussianZone
        ? ToRussian(registrant, attributes)
        : ToInternational(registrant, roles, attributes);

    private static Dictionary<string, string> ToInternational(
        RegistrarContact registrant,
        RegistrarRoleContacts roles,
        IReadOnlyDictionary<string, string> attributes)
    {
        // Each role accessor is handed the registrant as its fallback argument.
        var contacts = new[] { registrant, roles.AdminOr(registrant), roles.TechnicalOr(registrant), roles.BillingOr(registrant) };
        var fields = new Dictionary<string, string>();
        for (var index = 0; index < RolePrefixes.Length; index++)
        {
            AddRole(fields, RolePrefixes[index], contacts[index]);
        }
        AddAttributes(fields, attributes);
        return fields;
    }

    /// <summary>One role's prefixed field set, in the names RegRu's contact API expects for that role.</summary>
    private static void AddRole(Dictionary<string, string> fields, string prefix, RegistrarContact contact)
    {
        Put(fields, $"{prefix}_company", contact.Organization ?? PrivatePersonCompany);
        Put(fields, $"{prefix}_first_name", contact.FirstName);
        Put(fields, $"{prefix}_last_name", contact.LastName);
        Put(fields, $"{prefix}_email", contact.Email);
        Put(fields, $"{prefix}_phone", contact.Phone);
        Put(fields, $"{prefix}_addr", Street(contact));
        Put(fields, $"{prefix}_city", contact.City);
        Put(fields, $"{prefix}_state", contact.State);
        Put(fields, $"{prefix}_postcode", contact.PostalCode);
        Put(fields, $"{prefix}_country_code", contact.Country);
    }

    private static Dictionary<string, string> ToRussian(RegistrarContact registrant, IReadOnlyDictionary<string, string> attributes)
    {
        var fields = new Dictionary<string, string>();
        if (RegRuExtendedAttributes.IsOrganization(registrant))
        {
            Put(fields, "org", registrant.Organization);
        }
        else
        {
            // With one name missing, the interpolation leaves a stray space that Put trims, so
            // FirstName "A" and a null LastName gives "A"; with both missing, the value is blank
            // and the field is omitted.
            Put(fields, "person", $"{registrant.FirstName} {registrant.LastName}");
        }
        // Written as "PostalCode, City, Street"; the interpolation treats null parts as empty, so
        // the separators stay.
        Put(fields, "p_addr", $"{registrant.PostalCode}, {registrant.City}, {Street(registrant)}");
        Put(fields, "p_addr_city", registrant.City);
        Put(fields, "phone", registrant.Phone);
        Put(fields, "e_mail", registrant.Email);
        Put(fields, "country", registrant.Country);
        AddAttributes(fields, attributes);
        return fields;
    }

    private static void AddAttributes(Dictionary<string, string> fields, IReadOnlyDictionary<string, string> attributes)
    {
        foreach (var (name, value) in attributes)
        {
            Put(fields, name, RegRuExtendedAttributes.ToWireValue(name, value));
        }
    }

    private static string Street(RegistrarContact contact)
    {
        // A blank Address2 yields Address1 alone; otherwise the two are joined as "Address1,
        // Address2".
        return string.IsNullOrWhiteSpace(contact.Address2) ? contact.Address1 : $"{contact.Address1}, {contact.Address2}";
    }

    private static void Put(Dictionary<string, string> fields, string name, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            // Indexer assignment, so a later write under the same name replaces the earlier value
            // instead of throwing.
            fields[name] = value.Trim();
        }
    }
}
