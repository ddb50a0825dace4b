// Stands in for the Hostpanel SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Why a registrar refused a job.</summary>
public enum RegistrarRefusalReason
{
    /// <summary>The account lacks the funds.</summary>
    AccountNotFunded,
    /// <summary>The auth code was refused.</summary>
    AuthCodeInvalid,
    /// <summary>The job needs an auth code.</summary>
    AuthorizationRequired,
    /// <summary>The transfer stopped on a wrong auth code.</summary>
    BadAuthCode,
    /// <summary>The registrar rejected the contact details.</summary>
    ContactDetailsRejected,
    /// <summary>The registrar could not keep what was asked.</summary>
    CouldNotSaveRecord,
    /// <summary>The domain is registered already.</summary>
    DomainAlreadyRegistered,
    /// <summary>A contact lacks a part.</summary>
    IncompleteContact,
    /// <summary>A contact is not fit for the job.</summary>
    InvalidContact,
    /// <summary>The name is no domain name.</summary>
    InvalidDomain,
    /// <summary>The domain's state does not allow the job.</summary>
    InvalidDomainState,
    /// <summary>The nameservers are not fit for the job.</summary>
    InvalidNameservers,
    /// <summary>The domain is locked.</summary>
    Locked,
    /// <summary>The registrar rejected the nameservers.</summary>
    NameserversRejected,
    /// <summary>The registrar does not offer the job here.</summary>
    OperationNotAvailable,
    /// <summary>The registrar does not permit the job.</summary>
    OperationNotPermitted,
    /// <summary>The registrar refused the account.</summary>
    Refused,
    /// <summary>The registrar rejected the job.</summary>
    RegistrarRejected,
    /// <summary>The registry refused the job.</summary>
    RegistryRefused,
    /// <summary>The zone is not sold.</summary>
    TldUnsupported,
    /// <summary>A transfer is under way.</summary>
    TransferUnderway,
    /// <summary>The input did not pass the checks.</summary>
    ValidationFailed,
}

/// <summary>Why a name is not free to register.</summary>
public enum RegistrarAvailabilityReason
{
    /// <summary>Someone holds it.</summary>
    Registered,
    /// <summary>It is no domain name.</summary>
    InvalidDomain,
    /// <summary>It is sold at a premium price.</summary>
    Premium,
    /// <summary>The registry holds it back.</summary>
    Reserved,
    /// <summary>The zone is not sold.</summary>
    TldNotSupported,
    /// <summary>No answer could be had now.</summary>
    TemporarilyUnavailable,
}

/// <summary>The DNS record types the panel knows.</summary>
public enum RegistrarDnsRecordType
{
    /// <summary>An IPv4 address.</summary>
    A,
    /// <summary>An IPv6 address.</summary>
    AAAA,
    /// <summary>A canonical name.</summary>
    CNAME,
    /// <summary>A mail exchange.</summary>
    MX,
    /// <summary>Free text.</summary>
    TXT,
    /// <summary>A delegation.</summary>
    NS,
    /// <summary>A service.</summary>
    SRV,
    /// <summary>A certification-authority authorisation.</summary>
    CAA,
}

/// <summary>Why a connection test failed.</summary>
public enum PanelConnectionOutcome
{
    /// <summary>No credentials were there to try.</summary>
    Unauthenticated,
    /// <summary>The far side refused the credentials or the caller.</summary>
    AccessDenied,
    /// <summary>Nothing usable answered.</summary>
    Unreachable,
}

/// <summary>How a plug-in reports itself.</summary>
public enum PluginHealth
{
    /// <summary>It works.</summary>
    Healthy,
    /// <summary>It does not work.</summary>
    Unhealthy,
}

/// <summary>Why a plug-in's HTTP call failed.</summary>
public enum PluginHttpFault
{
    /// <summary>The time limit passed.</summary>
    Timeout,
    /// <summary>The body was larger than allowed.</summary>
    TooLarge,
    /// <summary>The reply came from another host or port than the one asked.</summary>
    WrongHost,
    /// <summary>The connection could not be made or broke.</summary>
    ConnectionFailed,
}
