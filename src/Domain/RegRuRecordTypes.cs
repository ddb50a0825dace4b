namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>The record types REG.RU lets a zone carry, as REG.RU names them.</summary>
public static class RegRuRecordTypes
{
    /// <summary>An IPv4 address.</summary>
    public const string A = "A";

    /// <summary>An IPv6 address.</summary>
    public const string Aaaa = "AAAA";

    /// <summary>A canonical name.</summary>
    public const string Cname = "CNAME";

    /// <summary>A mail exchange; carries a priority.</summary>
    public const string Mx = "MX";

    /// <summary>Free text.</summary>
    public const string Txt = "TXT";

    /// <summary>A delegation; carries no priority.</summary>
    public const string Ns = "NS";

    /// <summary>A service; carries a priority.</summary>
    public const string Srv = "SRV";

    /// <summary>A certification-authority authorisation.</summary>
    public const string Caa = "CAA";

    /// <summary>True when the type is one of those carrying a priority on its own line.</summary>
    /// <param name="type">The type as REG.RU names it.</param>
    public static bool HasPriority(string type)
    {
        // Case is ignored, so "mx" and "Srv" count as well. NS, CAA and every other type answer
        // false.
        return string.Equals(type, Mx, StringComparison.OrdinalIgnoreCase)
            || string.Equals(type, Srv, StringComparison.OrdinalIgnoreCase);
    }
}
