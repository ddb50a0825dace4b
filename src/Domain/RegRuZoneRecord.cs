using System;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>
/// One record of a DNS zone, in the shape REG.RU keeps it in.
/// </summary>
/// <param name="Type">
/// The record type, as REG.RU names it - <c>"A"</c>, <c>"AAAA"</c>, <c>"CNAME"</c>, <c>"MX"</c>,
/// <c>"TXT"</c>, <c>"NS"</c>, <c>"SRV"</c>, <c>"CAA"</c> .
/// </param>
/// <param name="Host">
/// Where the record answers, relative to the zone: <c>"www"</c>, or <see cref="ApexHost"/> for the
/// zone itself.
/// </param>
/// <param name="Value">
/// What the record says - an IP address, a host name, text - in the shape REG.RU expects for that
/// <paramref name="Type"/> .
/// </param>
/// <param name="Priority">
/// The priority an exchange or a service record is ordered by; nothing for a record that has none.
/// </param>
public sealed record RegRuZoneRecord(string Type, string Host, string Value, int? Priority)
{
    /// <summary>
    /// The host of the record that answers for the zone itself, the way REG.RU names it.
    /// </summary>
    public const string ApexHost = "@";

    /// <summary>
    /// Whether the other record is the same record - the same type, on the same host, with the same
    /// value - however a priority that does not go with the type is written.
    /// </summary>
    /// <param name="other">The record that is read back.</param>
    /// <returns>Whether it is the same record.</returns>
    public bool IsSameRecord(RegRuZoneRecord other)
    {
        // Type and host compare without case, but the value must match exactly, so values that
        // differ only in letter case count as different records.
        if (!string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(Value, other.Value, StringComparison.Ordinal))
        {
            return false;
        }

        // A priority counts only for types that take one; for other types a stray priority on
        // either side is ignored, so the records still match.
        return !RegRuRecordTypes.HasPriority(Type) || Priority == other.Priority;
    }

    /// <summary>
    /// Whether the record is complete enough to be ordered - a type, where it answers, and what it
    /// answers with, with a priority that is not negative, a priority where the type takes one, and a
    /// value that reads as a service or an authority record where the type is one.
    /// </summary>
    /// <returns>Whether the record may be ordered.</returns>
    public bool IsValid()
    {
        // A null priority passes this test; whether it is allowed depends on the type and is
        // checked next.
        if (string.IsNullOrWhiteSpace(Type) || string.IsNullOrWhiteSpace(Host) ||
            string.IsNullOrWhiteSpace(Value) || Priority is < 0)
        {
            return false;
        }

        // Zero is an accepted priority; only a missing one fails for these types.
        if (RegRuRecordTypes.HasPriority(Type) && Priority is null)
        {
            return false;
        }

        if (string.Equals(Type, "SRV", StringComparison.OrdinalIgnoreCase))
        {
            // Only the shape of the value is checked here; the parts it reads into are thrown
            // away.
            return RegRuRecordValues.TryReadSrv(Value, out _, out _, out _);
        }

        if (string.Equals(Type, "CAA", StringComparison.OrdinalIgnoreCase))
        {
            return RegRuRecordValues.TryReadCaa(Value, out _, out _, out _);
        }

        return true;
    }
}
