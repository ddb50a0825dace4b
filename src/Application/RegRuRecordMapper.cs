using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// The two directions between the panel's records and the zone's: the call only speaks the
/// types a zone has.
/// </summary>
internal static class RegRuRecordMapper
{
    /// <summary>
    /// The zone record this registrar record becomes, with its host, value and priority
    /// carried on unchanged.
    /// </summary>
    /// <param name="record">The record to put down.</param>
    public static RegRuZoneRecord ToZone(RegistrarDnsRecord record)
    {
        // A panel type with no zone form throws here, while the reverse direction returns null.
        var type = record.Type switch
        {
            RegistrarDnsRecordType.A => "A",
            RegistrarDnsRecordType.AAAA => "AAAA",
            RegistrarDnsRecordType.CNAME => "CNAME",
            RegistrarDnsRecordType.MX => "MX",
            RegistrarDnsRecordType.TXT => "TXT",
            RegistrarDnsRecordType.NS => "NS",
            RegistrarDnsRecordType.SRV => "SRV",
            RegistrarDnsRecordType.CAA => "CAA",
            _ => throw new ArgumentOutOfRangeException(nameof(record), record.Type, "The record type is not known."),
        };

        // The record's time to live is not carried into the zone record.
        return new(type, record.Host, record.Value, record.Priority);
    }

    /// <summary>
    /// The registrar record a zone record is, or null where its type is not one the panel knows.
    /// </summary>
    /// <param name="record">The record to read.</param>
    /// <param name="ttl">The time to live the record was served with.</param>
    public static RegistrarDnsRecord? ToRegistrar(RegRuZoneRecord record, int ttl)
    {
        // The type is upper-cased with the invariant culture, so "mx" and "MX" read alike whatever
        // the thread's culture. A type the panel does not know gives null rather than an
        // exception.
        RegistrarDnsRecordType? type = record.Type.ToUpperInvariant() switch
        {
            "A" => RegistrarDnsRecordType.A,
            "AAAA" => RegistrarDnsRecordType.AAAA,
            "CNAME" => RegistrarDnsRecordType.CNAME,
            "MX" => RegistrarDnsRecordType.MX,
            "TXT" => RegistrarDnsRecordType.TXT,
            "NS" => RegistrarDnsRecordType.NS,
            "SRV" => RegistrarDnsRecordType.SRV,
            "CAA" => RegistrarDnsRecordType.CAA,
            _ => null,
        };

        // The identifier stays null, and the time to live comes from the caller rather than from
        // the zone record.
        return type is { } known
            ? new RegistrarDnsRecord(null, known, record.Host, record.Value, ttl, record.Priority)
            : null;
    }
}
