namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>A read of a DNS zone.</summary>
/// <param name="Records">The records, in the order the registry holds them.</param>
/// <param name="Ttl">The time to live every record is held under, shared as the registry keeps it.</param>
public sealed record RegRuZone(IReadOnlyList<RegRuZoneRecord> Records, int Ttl)
{
    /// <summary>True when the zone already holds the same record.</summary>
    /// <param name="record">The record.</param>
    public bool Contains(RegRuZoneRecord record)
    {
        // Matching goes by IsSameRecord, not record equality. An empty zone contains nothing.
        return Records.Any(candidate => candidate.IsSameRecord(record));
    }
}
