/*
 * Extension checks that decide whether contact data is complete enough to buy a domain; the role
 * check reuses the single-contact check for each role that is set.
 */
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public static class RegRuContactChecks
{
    /// <summary>
    /// All eight listed fields must be non-null and contain a non-whitespace character; any field
    /// not listed here is not checked.
    /// </summary>
    public static bool IsCompleteForPurchase(this RegistrarContact contact) =>
        !string.IsNullOrWhiteSpace(contact.FirstName) && !string.IsNullOrWhiteSpace(contact.LastName) &&
        !string.IsNullOrWhiteSpace(contact.Email) && !string.IsNullOrWhiteSpace(contact.Phone) &&
        !string.IsNullOrWhiteSpace(contact.Address1) && !string.IsNullOrWhiteSpace(contact.City) &&
        !string.IsNullOrWhiteSpace(contact.PostalCode) && !string.IsNullOrWhiteSpace(contact.Country);

    /// <summary>
    /// An absent role counts as complete, so a set with all three roles null passes.
    /// </summary>
    public static bool AreCompleteForPurchase(this RegistrarRoleContacts roles) =>
        (roles.Admin is null || roles.Admin.IsCompleteForPurchase()) &&
        (roles.Technical is null || roles.Technical.IsCompleteForPurchase()) &&
        (roles.Billing is null || roles.Billing.IsCompleteForPurchase());
}
