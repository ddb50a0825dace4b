namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>
/// How Reg.ru judged whether an attribute could even be attempted in a call
/// (input_data.credentials.&lt;attribute&gt;_check).
/// </summary>
public enum RegRuAttributeCheck
{
    /// <summary>
    /// Numbering starts at 1, so an unset value (0) matches no verdict.
    /// </summary>
    Accepted = 1,

    Unsupported = 2,

    Incomplete = 3,
}
