namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// Which Reg.ru procedure a purchase reaches. They draw on separate funds and
/// answer differently: a registration's proof of payment names its domain,
/// while a transfer's names a bill.
/// </summary>
public enum RegRuPurchaseKind
{
    /// <summary>
    /// Starts at 1, so a default 0 selects neither procedure.
    /// </summary>
    Registration = 1,

    Transfer = 2,
}
