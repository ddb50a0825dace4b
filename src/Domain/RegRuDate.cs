using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

// A date without a zone is read as UTC.
public static class RegRuDate
{
    /// <summary>
    /// Null, empty or unparseable text gives null instead of throwing; an explicit offset is kept.
    /// </summary>
    public static DateTimeOffset? Parse(string? raw)
    {
        return DateTimeOffset.TryParse(
            raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? at
            : null;
    }
}
