/*
 * Holds the JSON member names and fixed string values of Reg.ru's API as constants, so that code
 * reading or building a payload spells each one from a single place. The class has no state and no
 * methods, and each constant must equal the text on the wire exactly, including its case.
 */
namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// The JSON member names Reg.ru's API answers in.
/// </summary>
internal static class RegRuMembers
{
    public const string Result = "result";

    public const string Success = "success";

    public const string Error = "error";

    /// <summary>
    /// Unlike its neighbours, this value starts with a capital letter, so leave its case as it is.
    /// </summary>
    public const string Available = "Available";

    public const string ErrorCode = "error_code";

    public const string Answer = "answer";

    public const string Domains = "domains";

    public const string Services = "services";

    public const string Dname = "dname";

    public const string State = "state";

    /// <summary>
    /// These are the one-letter service state codes, which pair by name with RegRuServiceState
    /// members. A letter other than these five has no constant here, which is the case
    /// RegRuServiceState.Unknown covers.
    /// </summary>
    public const string InactiveState = "N";

    public const string ActiveState = "A";

    public const string SuspendedState = "S";

    public const string DeletedState = "D";

    public const string TransferredState = "O";

    public const string CreationDate = "creation_date";

    public const string ExpirationDate = "expiration_date";

    public const string IsPremium = "is_premium";

    public const string Status = "status";

    /// <summary>
    /// These are the transfer status strings, each pairing by name with a RegRuTransferState
    /// member. Keep every value exactly as written, spelling included, since only the literal text
    /// can match.
    /// </summary>
    public const string PendingTransfer = "pendingTransfer";

    public const string PendingPayment = "pendingPayment";

    public const string PendingConfirmation = "pendingConfirmation";

    public const string AuthCodeError = "authinfoError";

    public const string ClientTransferProhibited = "clientTransferProhibited";

    public const string TransferProhibited = "transferProhibited";

    public const string TransferError = "transferError";

    public const string AlreadyTransferred = "alreadyTransfered";

    public const string TransferNotAvailable = "notAvailable";

    /// <summary>
    /// These are the two values a renewal answer is compared against: one for a completed renewal
    /// and one for a bill created without a renewal.
    /// </summary>
    public const string RenewSuccess = "renew_success";

    public const string RenewBillOnly = "only_bill_created";

    public const string Price = "price";

    public const string BillId = "bill_id";

    public const string Details = "details";

    public const string Nss = "nss";

    public const string Resp = "resp";

    public const string Ns = "ns";

    public const string Ip = "ip";

    public const string Rrs = "rrs";

    public const string Soa = "soa";

    public const string Ttl = "ttl";

    public const string Subname = "subname";

    public const string Rectype = "rectype";

    public const string Prio = "prio";

    public const string Content = "content";

    public const string ActionList = "action_list";

    public const string Records = "records";

    public const string Ds = "DS";

    /// <summary>
    /// These are the three DNSSEC status strings; updating is distinct from both enabled and
    /// disabled.
    /// </summary>
    public const string DnssecEnabled = "enabled";

    public const string DnssecDisabled = "disabled";

    public const string DnssecUpdating = "updating";

    public const string Prices = "prices";

    public const string RegPrice = "reg_price";

    public const string RenewPrice = "renew_price";

    public const string RegMinPeriod = "reg_min_period";

    public const string RegMaxPeriod = "reg_max_period";

    public const string Suggestions = "suggestions";

    public const string Name = "name";

    public const string AvailIn = "avail_in";

    public const string Currency = "currency";

    public const string Prepay = "prepay";

    /// <summary>
    /// The owner contact members share the o_ prefix. The RussianEmail, RussianPhone, person, org
    /// and p_addr members below are different names, so each contact value must be written under
    /// the name of its own set.
    /// </summary>
    public const string FirstName = "o_first_name";

    public const string LastName = "o_last_name";

    public const string Company = "o_company";

    public const string Email = "o_email";

    public const string Phone = "o_phone";

    public const string Address = "o_addr";

    public const string City = "o_city";

    public const string Region = "o_state";

    public const string Postcode = "o_postcode";

    public const string CountryCode = "o_country_code";

    public const string Person = "person";

    public const string Organization = "org";

    public const string RussianEmail = "e_mail";

    public const string RussianPhone = "phone";

    public const string PostalAddress = "p_addr";

    public const string PostalCity = "p_addr_city";

    public const string Country = "country";
}
