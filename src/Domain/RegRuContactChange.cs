using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

// A registrant change carries the whole contact record together with the role contacts and attributes.
public sealed record RegRuContactChange(RegRuDomainName Domain, RegistrarContact Contact,
    RegistrarRoleContacts Roles, IReadOnlyDictionary<string, string> Attributes);
