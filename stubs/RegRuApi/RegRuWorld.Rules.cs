// Stands in for REG.RU's reseller API, which can't be reached from here: the rules the functions
// share, the input readers, and the world's data and state.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace RegRuApi;

public sealed partial class RegRuWorld
{
    private static JsonObject Error(ApiError error) =>
        new() { ["result"] = "error", ["error_code"] = error.Code, ["error_text"] = error.Message };

    private static JsonDocument Parse(string inputData)
    {
        try
        {
            return JsonDocument.Parse(string.IsNullOrWhiteSpace(inputData) ? "{}" : inputData);
        }
        catch (JsonException)
        {
            throw new ApiError("PARAMETER_INCORRECT", "input_data is not JSON.");
        }
    }

    /// <summary>One answer item per domain asked for; an item that fails carries its own error.</summary>
    private static JsonArray PerDomain(JsonElement input, Func<string, JsonObject> answer)
    {
        if (Member(input, "domains") is not { ValueKind: JsonValueKind.Array } domains)
        {
            throw new ApiError("PARAMETER_MISSING", "No domains were given.");
        }

        var items = new JsonArray();
        foreach (var dname in domains.EnumerateArray().Select(domain => Text(domain, "dname") ?? string.Empty))
        {
            JsonObject item;
            try
            {
                item = answer(dname);
            }
            catch (ApiError error)
            {
                item = Error(error);
                item.Remove("result");
            }

            item["dname"] = dname;
            items.Add(item);
        }

        return items;
    }

    private AccountDomain Owned(string? dname) =>
        Normalize(dname) is { } name && _domains.TryGetValue(name, out var domain)
            ? domain
            : throw new ApiError("DOMAIN_NOT_FOUND", "The domain is not on the account.");

    private TransferOrder FindTransfer(string? dname) =>
        Normalize(dname) is { } name && _transfers.TryGetValue(name, out var order)
            ? order
            : throw new ApiError("DOMAIN_NOT_FOUND", "The account has no transfer of the domain.");

    private static string ValidName(string? dname) =>
        Normalize(dname) ?? throw new ApiError("INVALID_DOMAIN_NAME_FORMAT", "The name is no domain name.");

    /// <summary>The name in lower-case ASCII, or null where it is no name of two labels or more.</summary>
    private static string? Normalize(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        try
        {
            var ascii = new IdnMapping { UseStd3AsciiRules = true }.GetAscii(name.Trim().ToLowerInvariant());
            var labels = ascii.Split('.');
            return labels.Length >= 2 && labels.All(label => label.Length is > 0 and <= 63) ? ascii : null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>Everything after the first label, as the price list names zones.</summary>
    private static string ZoneOf(string name) => name[(name.IndexOf('.') + 1)..];

    private static bool IsRussian(string name) => RussianZones.Contains(ZoneOf(name));

    /// <summary>Why the name can't be registered now, or null where it can.</summary>
    private ApiError? Unregistrable(string name)
    {
        if (!_data.Zones.ContainsKey(ZoneOf(name)))
        {
            return new ApiError("DOMAIN_BAD_TLD", "The zone is not sold.");
        }

        if (_data.Reserved.Contains(name))
        {
            return new ApiError("DOMAIN_STOP_LIST", "The name is reserved.");
        }

        return _domains.ContainsKey(name) || _transfers.ContainsKey(name) || _elsewhere.ContainsKey(name)
            ? new ApiError("DOMAIN_ALREADY_EXISTS", "The name is registered.")
            : null;
    }

    private int Period(JsonElement input, string name)
    {
        var zone = _data.Zones[ZoneOf(name)];
        return Number(input, "period") is { } period && period >= zone.RegMinPeriod && period <= zone.RegMaxPeriod
            ? period
            : throw new ApiError("PARAMETER_INCORRECT", "The period is outside the zone's terms.");
    }

    /// <summary>The contacts as sent, once the fields the zone needs are there.</summary>
    private static Dictionary<string, string> Contacts(JsonElement input, string name)
    {
        var contacts = Member(input, "contacts") is { ValueKind: JsonValueKind.Object } given
            ? given.EnumerateObject().ToDictionary(field => field.Name, field => field.Value.ToString())
            : [];
        // A Russian zone takes the registrant's own form; any other takes four prefixed roles.
        string[] required = IsRussian(name)
            ? [contacts.ContainsKey("org") ? "org" : "person", "e_mail", "phone", "p_addr", "country"]
            : [.. RolePrefixes.SelectMany(prefix => RoleFields.Select(field => $"{prefix}_{field}"))];
        return required.All(field => contacts.TryGetValue(field, out var value) && !string.IsNullOrWhiteSpace(value))
            ? contacts
            : throw new ApiError("INVALID_CONTACTS", "A contact lacks a field the zone needs.");
    }

    /// <summary>
    /// The hosts the nss fields name, in order, and the child hosts with the addresses given for
    /// those under the domain; a host under the domain needs addresses, given or registered.
    /// </summary>
    private static (List<string> Nss, Dictionary<string, string[]> Hosts) Nameservers(
        JsonElement? fields, string domain, Dictionary<string, string[]> hosts)
    {
        var nss = new List<string>();
        var updated = new Dictionary<string, string[]>(hosts, StringComparer.Ordinal);
        for (var position = 0; fields is { } given && Text(given, $"ns{position}") is { } raw; position++)
        {
            var host = Normalize(raw) ?? throw new ApiError("INVALID_NSS", $"{raw} is no host name.");
            var ip = Text(given, $"ns{position}ip");
            if (host.EndsWith("." + domain, StringComparison.Ordinal))
            {
                updated[host] = (ip is null ? updated.GetValueOrDefault(host) : Addresses(ip))
                    ?? throw new ApiError("INVALID_NSS", $"{host} needs IP addresses.");
            }

            nss.Add(host);
        }

        return (nss, updated);
    }

    private static string ChildHost(AccountDomain domain, string? raw) =>
        Normalize(raw) is { } host && host.EndsWith("." + domain.Name, StringComparison.Ordinal)
            ? host
            : throw new ApiError("SUBD_INVALID", "The host is not under the domain.");

    /// <summary>The comma-separated addresses in their plain form, or null where one is no IP address.</summary>
    private static string[]? Addresses(string? text)
    {
        var parts = (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var addresses = parts.Select(part => IPAddress.TryParse(part, out var ip) ? ip.ToString() : null).ToArray();
        return addresses.Length > 0 && addresses.All(address => address is not null)
            ? [.. addresses.OfType<string>()]
            : null;
    }

    private static JsonObject Registry() => new() { ["resp"] = new JsonObject { ["status"] = "success" } };

    private void Charge(decimal price)
    {
        if (price > _balance)
        {
            throw new ApiError("NOT_ENOUGH_MONEY", "The account lacks the funds.");
        }

        _balance -= price;
    }

    private JsonObject Bill(string name) => new() { ["bill_id"] = ++_lastBill, ["dname"] = name };

    /// <summary>
    /// The state is always "A" here, whether or not the expiry date has passed, whereas REG.RU
    /// reports a service's state as it changes over the service's life.
    /// </summary>
    private static JsonObject Service(AccountDomain domain) => new()
    {
        ["dname"] = domain.Name,
        ["state"] = domain.State,
        ["creation_date"] = domain.Created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        ["expiration_date"] = domain.Expires.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Any currency other than roubles is refused here, while REG.RU also answers in the other
    /// currencies it supports.
    /// </summary>
    private static void RequireCurrency(JsonElement input)
    {
        if ((Text(input, "currency") ?? Currency) != Currency)
        {
            throw new ApiError("UNSUPPORTED_CURRENCY", "Only roubles are kept.");
        }
    }

    /// <summary>Hands a transfer whose delay has run on to the account, its expiry moved on by its period.</summary>
    private void CompleteTransfers()
    {
        // A transfer completes only when a call comes in and the fixed delay has run since it was
        // ordered or since the auth code was set again. It then takes the expiry the name had
        // elsewhere, moved on by the period ordered. At REG.RU, the registries settle a transfer
        // on their own schedule, whether or not calls are made.
        var now = _time.GetUtcNow();
        foreach (var (name, order) in _transfers.Where(pair =>
                     pair.Value.Status == "pendingTransfer" && now - pair.Value.Since >= _transferDelay))
        {
            var held = _elsewhere[name];
            _elsewhere.Remove(name);
            _domains[name] = new AccountDomain(name, Today, held.Expires.AddYears(order.Period))
            {
                Contacts = order.Contacts,
            };
            order.Status = "alreadyTransfered";
        }
    }

    /// <summary>Applies one zone action to the domain's records.</summary>
    private static void Apply(AccountDomain domain, JsonElement action)
    {
        var kind = Text(action, "action");
        if (kind == "remove_record")
        {
            var removed = domain.Records.RemoveAll(record =>
                record.Subname == Subname(action, "subdomain") &&
                record.Rectype == (Text(action, "record_type") ?? string.Empty).ToUpperInvariant() &&
                record.Content == Text(action, "content") &&
                (Number(action, "priority") is not { } priority || record.Prio == priority));
            if (removed == 0)
            {
                throw new ApiError("PARAMETER_INCORRECT", "The zone holds no such record.");
            }

            return;
        }

        var added = kind switch
        {
            "add_alias" => new ZoneRecord(Subname(action, "subdomain"), "A", Address(action, AddressFamily.InterNetwork), null),
            "add_aaaa" => new ZoneRecord(Subname(action, "subdomain"), "AAAA", Address(action, AddressFamily.InterNetworkV6), null),
            "add_cname" => new ZoneRecord(Subname(action, "subdomain"), "CNAME", Required(action, "canonical_name"), null),
            "add_mx" => new ZoneRecord(Subname(action, "subdomain"), "MX", Required(action, "mail_server"), NonNegative(action, "priority")),
            "add_txt" => new ZoneRecord(Subname(action, "subdomain"), "TXT", Required(action, "text"), null),
            "add_ns" => new ZoneRecord(Subname(action, "subdomain"), "NS", Required(action, "dns_server"), null),
            "add_srv" => new ZoneRecord(Subname(action, "service"), "SRV",
                $"{NonNegative(action, "weight")} {NonNegative(action, "port")} {Required(action, "target")}", NonNegative(action, "priority")),
            "add_caa" => new ZoneRecord(Subname(action, "subdomain"), "CAA",
                $"{NonNegative(action, "flags")} {Required(action, "tag")} \"{Required(action, "value")}\"", null),
            _ => throw new ApiError("INVALID_ACTION", $"There is no action {kind}."),
        };
        // A CNAME stands alone on its host.
        if (domain.Records.Any(record => record.Subname == added.Subname &&
                                         (added.Rectype == "CNAME" || record.Rectype == "CNAME")))
        {
            throw new ApiError("CONFLICT_CNAME", "A CNAME can't share its host.");
        }

        domain.Records.Add(added);
    }

    private static string Subname(JsonElement action, string member)
    {
        var subname = (Text(action, member) ?? string.Empty).Trim().ToLowerInvariant();
        return subname == "@" || SubnamePattern().IsMatch(subname)
            ? subname
            : throw new ApiError("SUBD_INVALID", $"{subname} is no host in the zone.");
    }

    private static string Address(JsonElement action, AddressFamily family) =>
        IPAddress.TryParse(Text(action, "ipaddr"), out var ip) && ip.AddressFamily == family
            ? ip.ToString()
            : throw new ApiError("IP_INVALID", "The address is not of the record's kind.");

    private static string Required(JsonElement action, string member) =>
        Text(action, member) is { Length: > 0 } value
            ? value
            : throw new ApiError("PARAMETER_MISSING", $"{member} is missing.");

    private static int NonNegative(JsonElement action, string member) =>
        Number(action, member) is { } number and >= 0
            ? number
            : throw new ApiError("PARAMETER_MISSING", $"{member} is missing.");

    /// <summary>The DS record in the form the registry keeps it, owned by the domain.</summary>
    private static string DsRecord(AccountDomain domain, string text)
    {
        var match = DsPattern().Match(text.Trim());
        return match.Success && int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) <= ushort.MaxValue
            ? $"{domain.Name}. IN DS {match.Groups[1]} {match.Groups[2]} {match.Groups[3]} {match.Groups[4].Value.ToUpperInvariant()}"
            : throw new ApiError("PARAMETER_INCORRECT", $"{text} is no DS record.");
    }

    private static JsonElement? Member(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var member) &&
        member.ValueKind != JsonValueKind.Null
            ? member
            : null;

    private static string? Text(JsonElement element, string name) => Member(element, name) switch
    {
        { ValueKind: JsonValueKind.String } text => text.GetString(),
        { ValueKind: JsonValueKind.Number } number => number.GetRawText(),
        _ => null,
    };

    private static int? Number(JsonElement element, string name) =>
        int.TryParse(Text(element, name), NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : null;

    [GeneratedRegex("^(\\*|[a-z0-9_]([a-z0-9_-]*[a-z0-9_])?)(\\.[a-z0-9_]([a-z0-9_-]*[a-z0-9_])?)*$")]
    private static partial Regex SubnamePattern();

    [GeneratedRegex("(?i)\\bDS\\s+(\\d+)\\s+(\\d+)\\s+(\\d+)\\s+([0-9a-f]+)$")]
    private static partial Regex DsPattern();

    /// <summary>The world's data file: zones sold, names held elsewhere, reserved and premium names.</summary>
    internal sealed record WorldData(
        Dictionary<string, ZonePrice> Zones,
        Dictionary<string, HeldElsewhere> RegisteredElsewhere,
        HashSet<string> Reserved,
        Dictionary<string, PremiumName> Premium);

    /// <summary>A zone's prices for a year, and the terms it is sold for.</summary>
    internal sealed record ZonePrice(decimal RegPrice, decimal RenewPrice, int RegMinPeriod, int RegMaxPeriod);

    /// <summary>A name another registrar holds, with the code its owner would give, and its expiry.</summary>
    internal sealed record HeldElsewhere(string Authinfo, DateOnly Expires);

    /// <summary>A premium name's first-year and renewal price.</summary>
    internal sealed record PremiumName(decimal Price, decimal RenewPrice);

    /// <summary>One record of a domain's zone.</summary>
    private sealed record ZoneRecord(string Subname, string Rectype, string Content, int? Prio);

    /// <summary>A domain on the account.</summary>
    private sealed class AccountDomain(string name, DateOnly created, DateOnly expires)
    {
        public string Name { get; } = name;
        public string State { get; } = "A";
        public DateOnly Created { get; } = created;
        public DateOnly Expires { get; set; } = expires;
        public Dictionary<string, string> Contacts { get; set; } = [];
        public List<string> Nss { get; set; } = [];
        public Dictionary<string, string[]> Hosts { get; set; } = new(StringComparer.Ordinal);
        public bool Private { get; set; }
        public bool AutoRenew { get; set; }
        public List<ZoneRecord> Records { get; } = [];
        public List<string> Ds { get; set; } = [];
    }

    /// <summary>A transfer the account ordered, and the status it stands in.</summary>
    private sealed class TransferOrder(int period, decimal paid, Dictionary<string, string> contacts)
    {
        public int Period { get; } = period;
        public decimal Paid { get; } = paid;
        public Dictionary<string, string> Contacts { get; } = contacts;
        public required string Status { get; set; }
        public DateTimeOffset Since { get; set; }
    }
}
