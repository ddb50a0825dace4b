/*
 * Parses a domain name into its first label and the zone after it, converting internationalized
 * labels to their ASCII form. Normalize trims and lowercases the name, splits it on dots and
 * passes each label through IdnMapping. It rejects the name if there are fewer than two labels, if
 * any label fails conversion, or if the joined result exceeds 253 characters. Parse then splits
 * the normalized text at the first dot.
 */
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuDomainName(string Label, string Tld)
{
    public const int MaxLabelLength = 63;

    public const int MaxNameLength = 253;

    private const char LabelSeparator = '.';

    private static readonly string[] RussianZones = ["ru", "su", "xn--p1ai"];

    public string Full => Label + '.' + Tld;

    // A subzone such as "msk.ru" or "com.ru" is Russian too, as "com.kz" counts for Kazakhstan.
    public bool IsRussianZone =>
        RussianZones.Any(zone => Tld == zone || Tld.EndsWith("." + zone, StringComparison.Ordinal));

    public static RegRuDomainName? Parse(string name)
    {
        var normalized = Normalize(name);
        if (normalized is null)
        {
            return null;
        }

        var labels = normalized.Split(LabelSeparator);

        // The first label becomes Label and everything after it, rejoined, becomes Tld:
        // "shop.msk.ru" gives "shop" and "msk.ru".
        return labels.Length >= 2
            ? new RegRuDomainName(labels[0], string.Join(LabelSeparator, labels[1..]))
            : null;
    }

    public static string? Normalize(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var labels = name.Trim().ToLowerInvariant().Split(LabelSeparator);

        if (labels.Length < 2)
        {
            return null;
        }

        var ascii = new string[labels.Length];

        for (var index = 0; index < labels.Length; index++)
        {
            var encoded = ToAscii(labels[index]);

            if (encoded is null)
            {
                return null;
            }

            ascii[index] = encoded;
        }

        var joined = string.Join(LabelSeparator, ascii);

        return joined.Length <= MaxNameLength ? joined : null;
    }

    private static string? ToAscii(string label)
    {
        // An empty label, from "a..ru" or a trailing dot as in "example.ru.", rejects the whole
        // name.
        if (label.Length == 0)
        {
            return null;
        }

        // STD3 rules allow only letters, digits and hyphens. GetAscii throws ArgumentException on
        // invalid input, which becomes null here.
        var mapping = new IdnMapping { UseStd3AsciiRules = true };

        try
        {
            var ascii = mapping.GetAscii(label);

            return ascii.Length is > 0 and <= MaxLabelLength ? ascii : null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
