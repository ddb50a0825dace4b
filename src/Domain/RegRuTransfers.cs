using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>What the transfer states of REG.RU decide, as the SDKs vocabulary.</summary>
public static class RegRuTransfers
{
    /// <summary>True when a read of the state is worth repeating: the move is still for the registry to finish.</summary>
    public static bool IsUnderway(RegRuTransferState state)
    {
        // NotAvailable counts as underway, so it is read again rather than taken as a failure.
        return state
            is RegRuTransferState.Pending
            or RegRuTransferState.PendingPayment
            or RegRuTransferState.PendingConfirmation
            or RegRuTransferState.NotAvailable;
    }

    /// <summary>The reason the state reports, where it settles the move against the plugin.</summary>
    /// <param name="state">The state.</param>
    public static RegistrarRefusalReason? FailureOf(RegRuTransferState state)
    {
        // Every other state gives null, the underway ones included: they report no refusal.
        return state switch
        {
            RegRuTransferState.AuthCodeError => RegistrarRefusalReason.BadAuthCode,
            RegRuTransferState.TransferProhibited or RegRuTransferState.ClientTransferProhibited
                => RegistrarRefusalReason.Locked,
            RegRuTransferState.TransferError => RegistrarRefusalReason.RegistryRefused,
            _ => null,
        };
    }
}
