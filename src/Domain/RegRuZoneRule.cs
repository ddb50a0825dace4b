using System.Collections.Generic;
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>
/// The shape a catalog entry asks of a DNS zone record.
/// </summary>
/// <param name="Required">The attributes a record has to carry.</param>
/// <param name="Optional">The attributes a record may carry as well.</param>
public sealed record RegRuZoneRule(
    IReadOnlyList<string> Required,
    IReadOnlyList<string> Optional)
{
    /// <summary>
    /// Whether the catalog entry reads the attribute at all.
    /// </summary>
    /// <param name="name">The attribute.</param>
    /// <returns>Whether it is read.</returns>
    public bool Takes(string name) =>
        Required.Contains(name, StringComparer.Ordinal) ||
        Optional.Contains(name, StringComparer.Ordinal);

    /// <summary>
    /// Whether a record that carries the attributes has everything the catalog entry asks of a
    /// record - each required attribute there and not blank.
    /// </summary>
    /// <param name="attributes">The attributes the record carries.</param>
    /// <returns>Whether it is complete.</returns>
    public bool IsCompleteIn(IReadOnlyDictionary<string, string> attributes) =>
        Required.All(name =>
            attributes.TryGetValue(name, out string? value) && !string.IsNullOrWhiteSpace(value));
}
