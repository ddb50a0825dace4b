namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// The order switches a registrar request can carry: whether the owner's data is hidden
/// behind the privacy of the register, and whether the domain renews on its own.
/// </summary>
internal sealed record RegRuOrderSwitches(bool WhoisPrivacy, bool AutoRenew)
{
    /// <summary>
    /// Neither switch, as the TLDs which carry no such switch are bought.
    /// </summary>
    public static RegRuOrderSwitches None { get; } = new(false, false);
}
