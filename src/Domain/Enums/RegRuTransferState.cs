namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// Every state Reg.ru reports for a transfer under way. Only Other settles it:
/// the owner declines through Reg.ru by email, never through this API.
/// </summary>
public enum RegRuTransferState
{
    /// <summary>
    /// On the wire this state is pendingTransfer, not a bare "pending", so the names do not line up
    /// one to one.
    /// </summary>
    Pending = 1,

    Other = 2,

    PendingPayment = 3,

    PendingConfirmation = 4,

    AuthCodeError = 5,

    ClientTransferProhibited = 6,

    TransferProhibited = 7,

    TransferError = 8,

    AlreadyTransferred = 9,

    NotAvailable = 10,
}
