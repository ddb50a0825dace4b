using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// The codes reg.ru's answers may carry: the ones an operation is read for, named in one place rather than
/// rewritten as a literal in every file, and the translation into the integration's contract. The sets below are
/// built from the code list as sent; refining a group is a change to the group, not to each operation.
/// </summary>
internal static class RegRuErrors
{
    /// <summary>The login pair was refused.</summary>
    public const string PasswordAuthFailed = "PASSWORD_AUTH_FAILED";

    /// <summary>The caller's address is not on the account's allowlist.</summary>
    public const string AccessDeniedFromIp = "ACCESS_DENIED_FROM_IP";

    /// <summary>The per-address connection rate was exceeded.</summary>
    public const string IpRateExceeded = "IP_EXCEEDED_ALLOWED_CONNECTION_RATE";

    /// <summary>The per-account connection rate was exceeded.</summary>
    public const string AccountRateExceeded = "ACCOUNT_EXCEEDED_ALLOWED_CONNECTION_RATE";

    /// <summary>reg.ru could not complete a work of its own making.</summary>
    public const string InternalError = "INTERNAL_API_ERROR";

    /// <summary>The command path is unknown, or resolves to a directory rather than to a command.</summary>
    public const string NoSuchCommand = "NO_SUCH_COMMAND";

    /// <summary>
    /// Throws when a code says the request itself was not settled: the login, the account, the rate, the server or
    /// the request's form. An operation's interpreter runs this before asking what the code means for it.
    /// </summary>
    public static void ThrowIfNotSettled(string? code)
    {
        // A null code means the reply named no error, so nothing here can decide against the
        // request.
        if (code is null)
        {
            return;
        }

        // This code has its own kind, AddressNotAllowed, kept apart from the refused-login codes.
        if (code == AccessDeniedFromIp)
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.AddressNotAllowed);
        }

        if (LoginRefused.Contains(code))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.AccessRefused);
        }

        if (AccountNotPermitted.Contains(code))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.NotPermitted);
        }

        // The rate and server groups throw RegRuUnavailableException, not
        // RegRuUnexpectedReplyException; the group a code sits in decides which one a caller
        // catches.
        if (RateLimited.Contains(code))
        {
            throw new RegRuUnavailableException(RegRuUnavailableKind.RateLimited);
        }

        if (ServerFailed.Contains(code))
        {
            throw new RegRuUnavailableException(RegRuUnavailableKind.ServerError);
        }

        if (WrongRequest.Contains(code))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnexpectedStatus);
        }
    }

    /// <summary>
    /// The translation of a code into the integration's contract. A code not named below is read as declined.
    /// </summary>
    public static RegRuOutcome OutcomeFor(string? code)
    {
        // The zone codes are not in the switch below, so without this check they would fall
        // through to Declined. A null code reaches the switch and reads as Declined.
        if (code is not null && ZoneNotOffered.Contains(code))
        {
            return RegRuOutcome.TldNotOffered;
        }

        // A code can sit in only one arm, because the compiler refuses a pattern already matched
        // by an earlier arm. Some codes read differently here than in AvailabilityFor. For
        // example, DOMAIN_INVALID_LENGTH is DomainUnavailable here but InvalidName there, so a
        // change to one list does not carry to the other.
        return code switch
        {
            "DOMAIN_NOT_FOUND" or "SERVICE_NOT_FOUND" or "SERVICE_ID_NOT_FOUND" => RegRuOutcome.NotFound,
            "DOMAIN_ALREADY_EXISTS" => RegRuOutcome.DomainUnavailable,
            "INVALID_DOMAIN_NAME" or "INVALID_DOMAIN_NAME_FORMAT" or "NO_DOMAIN" => RegRuOutcome.InvalidName,
            "DOMAIN_STOP_LIST" or "DOMAIN_INVALID_LENGTH" or "HAVE_MIXED_CODETABLES" or "DOMAIN_NAME_MUSTBEENG"
                or "DOMAIN_NAME_MUSTBERUS" or "DOMAIN_STOP_PATTERN" or "FREE_DATE_IN_FUTURE"
                or "DOMAIN_BAD_NAME_ONLYDIGITS" or "DOMAIN_BAD_NAME" or "INVALID_DOMAIN_NAME_PUNYCODE"
                or "INVALID_PUNYCODE_INPUT" => RegRuOutcome.DomainUnavailable,
            "INVALID_CONTACTS" or "CONTACTS_NOT_FOUND" or "PERSON_IS_NOT_COUNTRY_RESIDENT" => RegRuOutcome.ContactInvalid,
            "NOT_ENOUGH_MONEY" => RegRuOutcome.InsufficientFunds,
            "INVALID_AUTHINFO" or "AUTHINFO_NOT_FOUND" => RegRuOutcome.AuthCodeInvalid,
            "DOMAIN_PROTECTION" or "DOMAIN_IS_NOT_VERIFIED" or "NOT_ALLOWED_ORDER_BY_API"
                or "SERVICE_OPERATIONS_DISABLED" => RegRuOutcome.NotPermitted,
            "PRICES_NOT_FOUND" or "PARAMETER_MISSING" or "UNSUPPORTED_CURRENCY" or "PARAMETER_INCORRECT"
                or "UNSUPPORTED_UNICODE_SYMBOL" or "INVALID_RECORDS" or "INVALID_SERVICE_ID"
                or "REVERSE_ZONE_API_NOT_SUPPORTED" or "INVALID_ZONE_RECORD_TYPE" or "INVALID_ACTION" or "CONFLICT_CNAME"
                or "TOO_MANY_OBJECTS_IN_ONE_REQUEST" or "IP_INVALID" or "SUBD_INVALID" => RegRuOutcome.Rejected,
            "INVALID_NSS" => RegRuOutcome.NameserversInvalid,
            "DOMAIN_USES_REGRU_NSS" => RegRuOutcome.UsesRegRuNameservers,
            "DOMAIN_TOO_YOUNG" or "DATA_IS_READ_ONLY" or "DOMAIN_IS_NOT_ACTIVE" or "NOT_A_TRANSFER_ORDER"
                or "SERVICE_NOT_SUSPENDED" or "INCORRECT_STATE" or "SERVICE_EXPIRED" or "NOT_TRANSFERED_DOMAIN_STATUS"
                or "DOMAIN_DOESNT_SUPPORT_DNSSEC" or "DOMAIN_IS_NOT_USE_REGRU_NSS" or "DOMAIN_EXPIRED"
                or "DOMAIN_CLIENT_TRANSFER_PROHIBITED" or "UNDELEGATION_NOT_SUPPORTED_BY_TLD"
                or "DOMAIN_TRANSFER_PROHIBITED_UNKNOWN" or "DOMAIN_REGISTERED_VIA_DIRECTI" or "PROLONG_ERROR"
                or "UNDELEGATION_NOT_SUPPORTED_BY_DOMAIN_STATE" or "WAITING" => RegRuOutcome.NotAllowed,
            _ => RegRuOutcome.Declined,
        };
    }

    /// <summary>
    /// The translation of a code into what the code says about the <b>name</b>. A code that says the request was
    /// not settled throws first; a code named in none of the lists reads as unavailable.
    /// </summary>
    public static RegRuAvailabilityState AvailabilityFor(string? code)
    {
        // This runs first so that a login, rate or server code throws instead of being reported as
        // something about the name.
        ThrowIfNotSettled(code);
        if (code == "DOMAIN_ALREADY_EXISTS")
        {
            return RegRuAvailabilityState.Registered;
        }

        if (NameReserved.Contains(code))
        {
            return RegRuAvailabilityState.Reserved;
        }

        if (ZoneNotOffered.Contains(code))
        {
            return RegRuAvailabilityState.TldNotSupported;
        }

        // Any code that matches no list reads as Unavailable rather than throwing, and that
        // includes a code new to this file.
        return NameRules.Contains(code) ? RegRuAvailabilityState.InvalidName : RegRuAvailabilityState.Unavailable;
    }

    /// <summary>
    /// Ordinal matching means a code must match exactly, case included. Keep these sets disjoint:
    /// ThrowIfNotSettled checks them in order, and the first set that matches picks the exception.
    /// </summary>
    private static readonly HashSet<string> LoginRefused = new(StringComparer.Ordinal)
    {
        PasswordAuthFailed,
        "NO_USERNAME",
        "NO_AUTH",
        "USER_AUTHENTICATION_FAILED",
        "MORE_THAN_ONE_ACCOUNT_WITH_THE_SAME_EMAIL",
    };

    private static readonly HashSet<string> AccountNotPermitted = new(StringComparer.Ordinal)
    {
        "ACCESS_DENIED",
        "ACCOUNT_BLOCKED",
        "PURCHASES_DISABLED",
        "RESELLER_AUTH_FAILED",
        "ESIA_IDENTIFICATION_REQUIRED",
    };

    private static readonly HashSet<string> RateLimited = new(StringComparer.Ordinal)
    {
        IpRateExceeded,
        AccountRateExceeded,
        "BILLING_LOCK",
    };

    private static readonly HashSet<string> ServerFailed = new(StringComparer.Ordinal)
    {
        InternalError,
        "INTERNAL_ERROR",
        "SERVICE_UNAVAILABLE",
        "CONNECTION_FAILED",
        "CANT_GET_INFO_FROM_REGISTRY",
        "DOMAIN_ORDER_LOCKED",
        "DNSSEC_UPDATING_IN_PROGRESS",
    };

    private static readonly HashSet<string> WrongRequest = new(StringComparer.Ordinal)
    {
        NoSuchCommand,
        "HTTPS_ONLY",
        "ONLY_POST_ALLOWED",
        "QUERY_PARAMS_DISALLOWED",
    };

    // The checkDomain lists, named apart: the name's spelling, the name held back, and the zone not offered.
    private static readonly HashSet<string> NameRules = new(StringComparer.Ordinal)
    {
        "INVALID_DOMAIN_NAME", "INVALID_DOMAIN_NAME_FORMAT", "INVALID_DOMAIN_NAME_PUNYCODE",
        "INVALID_PUNYCODE_INPUT", "NO_DOMAIN", "DOMAIN_INVALID_LENGTH", "DOMAIN_BAD_NAME_ONLYDIGITS",
        "HAVE_MIXED_CODETABLES", "DOMAIN_NAME_MUSTBEENG", "DOMAIN_NAME_MUSTBERUS",
    };

    /// <summary>
    /// OutcomeFor reads these same codes as DomainUnavailable, but availability reads them as
    /// Reserved.
    /// </summary>
    private static readonly HashSet<string> NameReserved = new(StringComparer.Ordinal)
    {
        "DOMAIN_BAD_NAME", "DOMAIN_STOP_LIST", "DOMAIN_STOP_PATTERN", "FREE_DATE_IN_FUTURE",
    };

    /// <summary>
    /// Both OutcomeFor and AvailabilityFor use this set, so changing it changes both translations.
    /// </summary>
    private static readonly HashSet<string> ZoneNotOffered = new(StringComparer.Ordinal)
    {
        "DOMAIN_BAD_TLD", "TLD_DISABLED", "UNAVAILABLE_DOMAIN_ZONE",
    };
}
