/*
 * Builds Reg.ru request records from the plugin's domain, order, contact and zone models, with no
 * side effects. Domain references wrap the full name in a one-element list. Contact fields come
 * from RegRuContactMapper. Nameservers become position-based keys. Zone changes start from an
 * all-null action template.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Domain;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

/// <summary>
/// Turns the plugin's models into Reg.ru wire messages. Pure.
/// </summary>
internal static class RegRuWireMapper
{
    /// <summary>
    /// Keys by position: the first nameserver goes under ns0 and the fourth under ns3. There is no
    /// key for a fifth.
    /// </summary>
    private static readonly string[] NameserverFields = ["ns0", "ns1", "ns2", "ns3"];

    /// <summary>
    /// Wraps the full domain name in a one-element reference list.
    /// </summary>
    public static RegRuDomainsWire ToDomains(RegRuDomainName domain) =>
        new(
        [
            new RegRuDomainRefWire(domain.Full)
        ]);

    public static RegRuOrderWire ToOrder(RegRuPurchase purchase)
    {
        // Orders and contact changes both build their contact fields through the same mapper call.
        var contacts = RegRuContactMapper.ToFields(purchase.Domain, purchase.Contact, purchase.Roles, purchase.Attributes);
        // An empty list yields null rather than an empty dictionary, so the order carries no
        // nameserver fields.
        var nameservers = purchase.Nameservers.Count == 0 ? null : ToNameservers(purchase.Nameservers);

        return new RegRuOrderWire(purchase.Domain.Full, purchase.Years, contacts, nameservers, purchase.AuthCode);
    }

    public static RegRuRenewWire ToRenewal(RegRuDomainName domain, int years) =>
        new(
        [
            new RegRuDomainRefWire(domain.Full)
        ],
        years);

    public static RegRuContactsWire ToContacts(RegRuContactChange change)
    {
        var contacts = RegRuContactMapper.ToFields(change.Domain, change.Contact, change.Roles, change.Attributes);

        return new RegRuContactsWire(
        [
            new RegRuDomainRefWire(change.Domain.Full)
        ],
        contacts);
    }

    /// <summary>
    /// Nameservers without glue records.
    /// </summary>
    public static Dictionary<string, string> ToNameservers(IReadOnlyList<string> nameservers) =>
        ToNameservers([.. nameservers.Select(name => new RegRuNameserverHost(name, Array.Empty<string>()))]);

    /// <summary>
    /// Host names are trimmed but addresses are not. Example: a first host with two addresses
    /// yields ns0 holding its name and ns0ip holding both addresses joined by a comma.
    /// </summary>
    public static Dictionary<string, string> ToNameservers(IReadOnlyList<RegRuNameserverHost> nameservers)
    {
        var fields = new Dictionary<string, string>();

        // More than four hosts index past NameserverFields and throw IndexOutOfRangeException.
        for (var position = 0; position < nameservers.Count; position++)
        {
            fields[NameserverFields[position]] = nameservers[position].Name.Trim();

            // A host without addresses gets no ip key at all, not an empty one.
            if (nameservers[position].Addresses.Count > 0)
            {
                fields[NameserverFields[position] + "ip"] = string.Join(',', nameservers[position].Addresses);
            }
        }

        return fields;
    }

    public static RegRuZoneActionWire ToAction(RegRuZoneChange change)
    {
        var record = change.Record;

        // Removal skips the type switch, so any type is accepted. The type is upper-cased, and
        // priority is sent only for types HasPriority accepts.
        if (change.Remove)
        {
            return Empty("remove_record") with
            {
                Subdomain = record.Host,
                RecordType = record.Type.ToUpperInvariant(),
                Content = record.Value,
                Priority = RegRuRecordTypes.HasPriority(record.Type) ? record.Priority : null
            };
        }

        // Upper-casing makes the match case-insensitive. A records map to add_alias, and an
        // unknown type throws ArgumentOutOfRangeException.
        return record.Type.ToUpperInvariant() switch
        {
            "A" => Empty("add_alias") with { Subdomain = record.Host, Ipaddr = record.Value },
            "AAAA" => Empty("add_aaaa") with { Subdomain = record.Host, Ipaddr = record.Value },
            "CNAME" => Empty("add_cname") with { Subdomain = record.Host, CanonicalName = record.Value },
            "MX" => Empty("add_mx") with { Subdomain = record.Host, MailServer = record.Value, Priority = record.Priority },
            "TXT" => Empty("add_txt") with { Subdomain = record.Host, Text = record.Value },
            "NS" => Empty("add_ns") with { Subdomain = record.Host, DnsServer = record.Value },
            "SRV" => ToSrv(record),
            "CAA" => ToCaa(record),
            _ => throw new ArgumentOutOfRangeException(nameof(change), record.Type, "The record type is not known.")
        };
    }

    private static RegRuZoneActionWire ToSrv(RegRuZoneRecord record)
    {
        // The record value must parse into weight, port and target; otherwise ArgumentException is
        // thrown.
        if (!RegRuRecordValues.TryReadSrv(record.Value, out var weight, out var port, out var target))
        {
            throw new ArgumentException("The SRV record has no weight, port and target.", nameof(record));
        }

        // SRV puts the host in Service rather than Subdomain and takes its priority from the
        // record.
        return Empty("add_srv") with
        {
            Service = record.Host,
            Priority = record.Priority,
            Weight = weight,
            Port = port,
            Target = target
        };
    }

    private static RegRuZoneActionWire ToCaa(RegRuZoneRecord record)
    {
        // The value must parse into flags, tag and value, or ArgumentException is thrown.
        if (!RegRuRecordValues.TryReadCaa(record.Value, out var flags, out var tag, out var value))
        {
            throw new ArgumentException("The CAA record has no flags, tag and value.", nameof(record));
        }

        return Empty("add_caa") with
        {
            Subdomain = record.Host,
            Flags = flags,
            Tag = tag,
            Value = value
        };
    }

    /// <summary>
    /// Only the action name is set. Callers fill just their action's fields with a with-expression
    /// and leave the rest null.
    /// </summary>
    private static RegRuZoneActionWire Empty(string action) => new(
        action,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null);
}
