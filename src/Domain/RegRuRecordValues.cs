using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>Turns a zone record's value into the parts REG.RU carries one record apiece as.</summary>
/// <remarks>
///     <para>
///         An SRV record's value is "priority weight port target", and the priority travels on the record line itself.
///         A CAA record's value is "flags tag value".
///     </para>
/// </remarks>
public static class RegRuRecordValues
{
    /// <summary>
    ///     Reads an SRV record's value. The parts are split on runs of spaces into at most three, empty parts left out.
    /// </summary>
    /// <param name="value">"priority weight port target", with the priority already removed.</param>
    /// <param name="weight">The weight.</param>
    /// <param name="port">The port.</param>
    /// <param name="target">The target host.</param>
    public static bool TryReadSrv(string value, out int weight, out int port, out string target)
    {
        weight = 0;
        port = 0;
        target = string.Empty;

        // With at most three parts, any spaces after the second part stay in the target. "10 5060
        // sip.example.org" gives weight 10, port 5060 and target "sip.example.org".
        string[] parts = value.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // An empty value or one with fewer than three parts fails, leaving zero and an empty
        // target.
        if (parts.Length is not 3)
        {
            return false;
        }

        target = parts[2];

        // NumberStyles.None rejects signs, so "-1" and "+5" fail. The target is already set even
        // when this returns false.
        return int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out weight)
            && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port);
    }

    /// <summary>Reads a CAA record's value. The authority keeps its own spaces, which is why not every part is taken the same way.</summary>
    /// <param name="value">"flags tag authority"; quotes round the authority are removed here.</param>
    /// <param name="flags">The flags.</param>
    /// <param name="tag">The tag, as the zone holds it.</param>
    /// <param name="authority">The authority, without surrounding quotes.</param>
    public static bool TryReadCaa(string value, out int flags, out string tag, out string authority)
    {
        flags = 0;
        tag = string.Empty;
        authority = string.Empty;

        // The third part keeps its inner spaces. "0 issue "ca.example"" gives flags 0, tag "issue"
        // and authority "ca.example".
        string[] parts = value.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length is not 3)
        {
            return false;
        }

        tag = parts[1];
        // Trim removes every leading and trailing quote, not only one pair.
        authority = parts[2].Trim('"');

        // Flags are parsed last, so tag and authority are filled even when this returns false.
        return int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out flags);
    }
}
