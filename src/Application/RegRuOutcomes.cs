using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// The two ways the registrar's outcome is turned into a panel answer: the reason for a
/// purchase that was refused, and the result of a change that was asked for.
/// </summary>
internal static class RegRuOutcomes
{
    /// <summary>
    /// The reason the panel gives for a purchase the registrar refused. An order that was
    /// accepted has no such reason.
    /// </summary>
    /// <param name="outcome">The outcome the registrar gave for the order.</param>
    /// <param name="unavailable">The reason given when the domain is not available.</param>
    /// <param name="notAllowed">The reason given when the order is not allowed or its object is not found.</param>
    public static RegistrarRefusalReason ReasonForPurchase(
        RegRuOutcome outcome,
        RegistrarRefusalReason unavailable,
        RegistrarRefusalReason notAllowed) => outcome switch
    {
        RegRuOutcome.DomainUnavailable => unavailable,
        RegRuOutcome.InvalidName or RegRuOutcome.TldNotOffered => RegistrarRefusalReason.TldUnsupported,
        RegRuOutcome.ContactInvalid => RegistrarRefusalReason.ContactDetailsRejected,
        RegRuOutcome.NameserversInvalid => RegistrarRefusalReason.NameserversRejected,
        RegRuOutcome.InsufficientFunds => RegistrarRefusalReason.AccountNotFunded,
        RegRuOutcome.AuthCodeInvalid => RegistrarRefusalReason.AuthCodeInvalid,
        RegRuOutcome.NotPermitted => RegistrarRefusalReason.OperationNotPermitted,
        RegRuOutcome.NotFound or RegRuOutcome.NotAllowed => notAllowed,
        RegRuOutcome.Rejected or RegRuOutcome.UsesRegRuNameservers or RegRuOutcome.Declined
            => RegistrarRefusalReason.RegistrarRejected,
        RegRuOutcome.Accepted => throw new ArgumentOutOfRangeException(
            nameof(outcome),
            outcome,
            "An order that was accepted has no refusal reason."),
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "The outcome is not known."),
    };

    /// <summary>
    /// The panel's answer for an operation the registrar was asked to make.
    /// </summary>
    /// <param name="outcome">The outcome the registrar gave.</param>
    /// <param name="declined">The reason given for a change the registrar declined.</param>
    public static OperationResult<RegistrarRefusalReason> ResultForChange(
        RegRuOutcome outcome,
        RegistrarRefusalReason declined) =>
        outcome switch
        {
            RegRuOutcome.Accepted => OperationResult<RegistrarRefusalReason>.Done(),
            RegRuOutcome.NotFound => OperationResult<RegistrarRefusalReason>.NotFound(),
            RegRuOutcome.ContactInvalid => OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.ContactDetailsRejected),
            RegRuOutcome.UsesRegRuNameservers or RegRuOutcome.NameserversInvalid =>
                OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.NameserversRejected),
            RegRuOutcome.InsufficientFunds => OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.AccountNotFunded),
            RegRuOutcome.AuthCodeInvalid => OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.AuthCodeInvalid),
            RegRuOutcome.NotPermitted => OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.OperationNotPermitted),
            RegRuOutcome.TldNotOffered => OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.TldUnsupported),
            RegRuOutcome.DomainUnavailable or RegRuOutcome.InvalidName or RegRuOutcome.Rejected
                or RegRuOutcome.NotAllowed or RegRuOutcome.Declined
                => OperationResult<RegistrarRefusalReason>.Refused(declined),
            _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "The outcome is not known."),
        };
}
