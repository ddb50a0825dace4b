// Stands in for the Hostpanel SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>The registrar account a job runs under, as the panel keeps it.</summary>
public sealed record RegistrarConnection(
    string AccountName, string ApiKey, string ApiUrl, string? ApiSecret, bool Sandbox);

/// <summary>A domain the panel knows, by its id and name.</summary>
public sealed record RegistrarDomain(string Id, string Name);

/// <summary>A domain in a registrar's listing.</summary>
public sealed record RegistrarListedDomain(RegistrarDomain Domain, DateTimeOffset? ExpiresAt);

/// <summary>One page of a registrar's listing; NextCursor is null on the last.</summary>
public sealed record RegistrarDomainPage(IReadOnlyList<RegistrarListedDomain> Domains, string? NextCursor);

/// <summary>A domain contact.</summary>
public sealed record RegistrarContact(
    string FirstName, string LastName, string? Organization, string Email, string Phone,
    string Address1, string? Address2, string City, string State, string PostalCode, string Country);

/// <summary>The role contacts of a domain; an absent role takes the registrant.</summary>
public sealed record RegistrarRoleContacts(
    RegistrarContact? Admin, RegistrarContact? Technical, RegistrarContact? Billing)
{
    /// <summary>The admin contact, or <paramref name="contact"/> where there is none.</summary>
    public RegistrarContact AdminOr(RegistrarContact contact) => Admin ?? contact;

    /// <summary>The technical contact, or <paramref name="contact"/> where there is none.</summary>
    public RegistrarContact TechnicalOr(RegistrarContact contact) => Technical ?? contact;

    /// <summary>The billing contact, or <paramref name="contact"/> where there is none.</summary>
    public RegistrarContact BillingOr(RegistrarContact contact) => Billing ?? contact;
}

/// <summary>A DNSSEC delegation signer record.</summary>
public sealed record RegistrarDsRecord(int KeyTag, int Algorithm, int DigestType, string Digest);

/// <summary>A DNS record as the panel shows it.</summary>
public sealed record RegistrarDnsRecord(
    string? Id, RegistrarDnsRecordType Type, string Host, string Value, int Ttl, int? Priority);

/// <summary>Whether a name is free, and why not where it is not.</summary>
public sealed record RegistrarAvailability(bool Available)
{
    /// <summary>Why the name is not free.</summary>
    public RegistrarAvailabilityReason? Reason { get; init; }

    /// <summary>The price of a premium name.</summary>
    public RegistrarPremiumPrice? PremiumPrice { get; init; }
}

/// <summary>The price of a premium name.</summary>
public sealed record RegistrarPremiumPrice(string Currency, decimal Register, decimal? Renew);

/// <summary>A domain order: its name, its expiry where known, and whether it is still pending.</summary>
public sealed record RegistrarOrder(string DomainName, DateTimeOffset? ExpiresAt, bool Pending);

/// <summary>A domain's EPP authorisation code.</summary>
public sealed record RegistrarEppCode(string Code);

/// <summary>A domain's public registration data.</summary>
public sealed record RegistrarWhois(
    string Registrar, string RegistrantName, DateTimeOffset RegisteredAt, DateTimeOffset ExpiresAt);

/// <summary>A zone's prices by number of years.</summary>
public sealed record RegistrarTldPricing(
    string Tld, string Currency, IReadOnlyDictionary<int, decimal> Register,
    IReadOnlyDictionary<int, decimal> Renew, IReadOnlyDictionary<int, decimal> Transfer);

/// <summary>A name suggested for a query.</summary>
public sealed record RegistrarSuggestion(string Name, decimal? Price);

/// <summary>An account's balance.</summary>
public sealed record RegistrarBalance(string Currency, decimal Amount);
