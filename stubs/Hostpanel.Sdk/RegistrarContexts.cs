// Stands in for the Hostpanel SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>An availability question.</summary>
public sealed record RegistrarAvailabilityContext(RegistrarConnection Connection, string DomainName);

/// <summary>A registration order.</summary>
public sealed record RegistrarRegisterContext(
    RegistrarConnection Connection, string DomainName, int Years, RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts, IReadOnlyDictionary<string, string> ExtendedAttributes,
    IReadOnlyList<string> Nameservers, bool WhoisPrivacy, bool AutoRenew);

/// <summary>A transfer order.</summary>
public sealed record RegistrarTransferContext(
    RegistrarConnection Connection, string DomainName, string EppCode, int Years, RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts, IReadOnlyDictionary<string, string> ExtendedAttributes, bool WhoisPrivacy);

/// <summary>A renewal order.</summary>
public sealed record RegistrarRenewContext(
    RegistrarConnection Connection, RegistrarDomain Domain, int Years, DateTimeOffset? CurrentExpiresAt);

/// <summary>A job on one domain.</summary>
public sealed record RegistrarDomainContext(RegistrarConnection Connection, RegistrarDomain Domain);

/// <summary>A domain's new nameservers.</summary>
public sealed record RegistrarNameserversContext(
    RegistrarConnection Connection, RegistrarDomain Domain, IReadOnlyList<string> Nameservers);

/// <summary>A domain's switch turned on or off.</summary>
public sealed record RegistrarFlagContext(RegistrarConnection Connection, RegistrarDomain Domain, bool Enabled);

/// <summary>A child nameserver and its addresses.</summary>
public sealed record RegistrarChildNameserverContext(
    RegistrarConnection Connection, RegistrarDomain Domain, string HostName, IReadOnlyList<string> IpAddresses);

/// <summary>A child nameserver to remove.</summary>
public sealed record RegistrarChildNameserverRemovalContext(
    RegistrarConnection Connection, RegistrarDomain Domain, string HostName);

/// <summary>A domain's new contacts.</summary>
public sealed record RegistrarContactContext(
    RegistrarConnection Connection, RegistrarDomain Domain, RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts, IReadOnlyDictionary<string, string> ExtendedAttributes);

/// <summary>A DNS record to add.</summary>
public sealed record RegistrarDnsRecordContext(
    RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);

/// <summary>A DNS record as listed, and the record wanted in its place.</summary>
public sealed record RegistrarDnsRecordUpdateContext(
    RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Listed, RegistrarDnsRecord Wanted);

/// <summary>A DNS record to remove.</summary>
public sealed record RegistrarDnsRecordRemovalContext(
    RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);

/// <summary>A price-list question.</summary>
public sealed record RegistrarPricingContext(RegistrarConnection Connection);

/// <summary>A listing question, from the cursor on; null starts at the first page.</summary>
public sealed record RegistrarDomainListContext(RegistrarConnection Connection, string? Cursor);

/// <summary>A connection test.</summary>
public sealed record RegistrarTestConnectionContext(RegistrarConnection Connection);

/// <summary>A WHOIS question.</summary>
public sealed record RegistrarWhoisContext(RegistrarConnection Connection, string DomainName);

/// <summary>A domain's wanted DS records; none switches DNSSEC off.</summary>
public sealed record RegistrarDnssecContext(
    RegistrarConnection Connection, RegistrarDomain Domain, IReadOnlyList<RegistrarDsRecord> Records);

/// <summary>A suggestion question.</summary>
public sealed record RegistrarSuggestionsContext(
    RegistrarConnection Connection, string Query, IReadOnlyList<string> Tlds, int Limit);

/// <summary>A balance question.</summary>
public sealed record RegistrarBalanceContext(RegistrarConnection Connection);
