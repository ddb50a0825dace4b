// Stands in for REG.RU's reseller API, which can't be reached from here: the reseller account, its
// domains and the world around them (world.json), kept in memory for the run and changed by the
// calls as the plug-in sends them.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RegRuApi;

/// <summary>An error REG.RU answers, for a whole call or for one item of it.</summary>
public sealed class ApiError(string code, string text) : Exception(text)
{
    /// <summary>The error code, one the plug-in's RegRuErrors names.</summary>
    public string Code { get; } = code;
}

/// <summary>The account, its domains and the names held elsewhere, and the functions that change them.</summary>
public sealed partial class RegRuWorld
{
    private const string Currency = "RUR";
    private static readonly string[] RussianZones = ["ru", "su", "xn--p1ai"];
    private static readonly string[] RolePrefixes = ["o", "a", "t", "b"];
    private static readonly string[] RoleFields = ["first_name", "last_name", "email", "phone", "addr", "city", "country_code"];
    private static readonly string[] SuggestionForms = ["{0}", "my{0}", "{0}online", "get{0}"];
    private static readonly JsonSerializerOptions DataOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly Lock _gate = new();
    private readonly WorldData _data;
    private readonly Dictionary<string, HeldElsewhere> _elsewhere;
    private readonly string _username;
    private readonly string _password;
    private readonly TimeSpan _transferDelay;
    private readonly TimeProvider _time;
    private readonly Dictionary<string, Func<JsonElement, JsonObject>> _functions;
    private readonly Dictionary<string, AccountDomain> _domains = new(StringComparer.Ordinal);
    private readonly Dictionary<string, TransferOrder> _transfers = new(StringComparer.Ordinal);
    private decimal _balance;
    private int _lastBill;

    private RegRuWorld(WorldData data, string username, string password, decimal balance, TimeSpan transferDelay,
        TimeProvider time)
    {
        _data = data;
        _elsewhere = new Dictionary<string, HeldElsewhere>(data.RegisteredElsewhere, StringComparer.Ordinal);
        _username = username;
        _password = password;
        _balance = balance;
        _transferDelay = transferDelay;
        _time = time;
        _functions = new Dictionary<string, Func<JsonElement, JsonObject>>(StringComparer.Ordinal)
        {
            ["nop"] = _ => [],
            ["domain/check"] = Check,
            ["domain/create"] = Create,
            ["domain/transfer"] = Transfer,
            ["domain/get_transfer_status"] = GetTransferStatus,
            ["domain/cancel_transfer"] = CancelTransfer,
            ["domain/set_new_authinfo"] = SetNewAuthInfo,
            ["domain/get_nss"] = GetNss,
            ["domain/update_nss"] = UpdateNss,
            ["domain/register_ns"] = RegisterNs,
            ["domain/delete_ns"] = DeleteNs,
            ["domain/update_contacts"] = UpdateContacts,
            ["domain/update_private_person_flag"] = UpdatePrivatePersonFlag,
            ["domain/get_prices"] = GetPrices,
            ["domain/get_suggest"] = GetSuggest,
            ["service/get_info"] = GetInfo,
            ["service/get_list"] = GetList,
            ["service/get_details"] = GetDetails,
            ["service/renew"] = Renew,
            ["service/set_autorenew_flag"] = SetAutoRenewFlag,
            ["zone/get_resource_records"] = GetResourceRecords,
            ["zone/update_records"] = UpdateRecords,
            ["dnssec/get_status"] = GetDnssecStatus,
            ["dnssec/get_records"] = GetDnssecRecords,
            ["dnssec/add_keys"] = AddDnssecKeys,
            ["dnssec/disable"] = DisableDnssec,
            ["user/get_balance"] = GetBalance,
        };
    }

    private DateOnly Today => DateOnly.FromDateTime(_time.GetUtcNow().UtcDateTime);

    /// <summary>Reads the world from its data file and opens the account on it.</summary>
    public static RegRuWorld Load(string dataFile, string username, string password, decimal balance,
        TimeSpan transferDelay, TimeProvider time) =>
        new(JsonSerializer.Deserialize<WorldData>(File.ReadAllText(dataFile), DataOptions)
                ?? throw new InvalidDataException($"{dataFile} holds no world."),
            username, password, balance, transferDelay, time);

    /// <summary>Runs one function for the login pair and answers REG.RU's envelope.</summary>
    public JsonObject Call(string function, string username, string password, string inputData)
    {
        lock (_gate)
        {
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    throw new ApiError("NO_USERNAME", "No username was given.");
                }

                if (username != _username || password != _password)
                {
                    throw new ApiError("PASSWORD_AUTH_FAILED", "The username or the password is wrong.");
                }

                if (!_functions.TryGetValue(function, out var run))
                {
                    throw new ApiError("NO_SUCH_COMMAND", $"There is no function {function}.");
                }

                // Completing transfers before each function lets a status, list or zone call see
                // the domain move onto the account without any call that polls for it.
                CompleteTransfers();
                using var input = Parse(inputData);
                return new JsonObject { ["result"] = "success", ["answer"] = run(input.RootElement) };
            }
            catch (ApiError error)
            {
                return Error(error);
            }
        }
    }

    private JsonObject Check(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var name = ValidName(dname);
            if (Unregistrable(name) is { } refusal)
            {
                throw refusal;
            }

            var item = new JsonObject { ["result"] = "Available" };
            if (_data.Premium.TryGetValue(name, out var premium))
            {
                item["is_premium"] = 1;
                item["price"] = premium.Price;
                item["currency"] = Currency;
                item["renew_price"] = premium.RenewPrice;
            }

            return item;
        }),
    };

    private JsonObject Create(JsonElement input)
    {
        var name = ValidName(Text(input, "domain_name"));
        if (Unregistrable(name) is { } refusal)
        {
            throw refusal;
        }

        var period = Period(input, name);
        var contacts = Contacts(input, name);
        var (nss, hosts) = Nameservers(Member(input, "nss"), name, []);
        var price = _data.Premium.TryGetValue(name, out var premium)
            ? premium.Price + premium.RenewPrice * (period - 1)
            : _data.Zones[ZoneOf(name)].RegPrice * period;
        Charge(price);
        _domains[name] = new AccountDomain(name, Today, Today.AddYears(period))
        {
            Contacts = contacts, Nss = nss, Hosts = hosts,
        };
        return Bill(name);
    }

    private JsonObject Transfer(JsonElement input)
    {
        var name = ValidName(Text(input, "domain_name"));
        if (!_data.Zones.TryGetValue(ZoneOf(name), out var zone))
        {
            throw new ApiError("DOMAIN_BAD_TLD", "The zone is not sold.");
        }

        if (_domains.ContainsKey(name) || _transfers.ContainsKey(name))
        {
            throw new ApiError("DOMAIN_ALREADY_EXISTS", "The domain is on the account already.");
        }

        if (!_elsewhere.TryGetValue(name, out var held))
        {
            throw new ApiError("DOMAIN_NOT_FOUND", "No registrar holds the domain.");
        }

        var period = Period(input, name);
        var contacts = Contacts(input, name);
        var price = zone.RenewPrice * period;
        Charge(price);
        var status = Text(input, "authinfo") == held.Authinfo ? "pendingTransfer" : "authinfoError";
        _transfers[name] = new TransferOrder(period, price, contacts) { Status = status, Since = _time.GetUtcNow() };
        return Bill(name);
    }

    private JsonObject GetTransferStatus(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname => new JsonObject { ["status"] = FindTransfer(dname).Status }),
    };

    private JsonObject CancelTransfer(JsonElement input)
    {
        var name = ValidName(Text(input, "dname"));
        var order = FindTransfer(name);
        if (order.Status is not ("pendingTransfer" or "authinfoError"))
        {
            throw new ApiError("INCORRECT_STATE", "The transfer is over.");
        }

        _transfers.Remove(name);
        _balance += order.Paid;
        return [];
    }

    private JsonObject SetNewAuthInfo(JsonElement input)
    {
        var name = ValidName(Text(input, "dname"));
        var order = FindTransfer(name);
        if (order.Status != "authinfoError")
        {
            throw new ApiError("INCORRECT_STATE", "The transfer is not waiting for an auth code.");
        }

        if (Text(input, "authinfo") != _elsewhere[name].Authinfo)
        {
            throw new ApiError("INVALID_AUTHINFO", "The auth code is wrong.");
        }

        order.Status = "pendingTransfer";
        order.Since = _time.GetUtcNow();
        return [];
    }

    private JsonObject GetNss(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            // Only the hosts the domain is delegated to, in order; a child host that is only registered is not listed.
            var listed = new JsonArray();
            foreach (var host in domain.Nss)
            {
                var entry = new JsonObject { ["ns"] = host };
                if (domain.Hosts.TryGetValue(host, out var addresses))
                {
                    entry["ip"] = string.Join(',', addresses);
                }

                listed.Add(entry);
            }

            return new JsonObject { ["nss"] = listed };
        }),
    };

    private JsonObject UpdateNss(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            var (nss, hosts) = Nameservers(Member(input, "nss"), domain.Name, domain.Hosts);
            if (nss.Count == 0)
            {
                throw new ApiError("INVALID_NSS", "No nameserver was given.");
            }

            domain.Nss = nss;
            domain.Hosts = hosts;
            return new JsonObject { ["result"] = "success" };
        }),
    };

    private JsonObject RegisterNs(JsonElement input)
    {
        var domain = Owned(Text(input, "domain_name"));
        var host = ChildHost(domain, Text(input, "ns0"));
        var addresses = Addresses(Text(input, "ns0ip")) ?? throw new ApiError("IP_INVALID", "The addresses are not IP addresses.");
        if (!domain.Hosts.TryAdd(host, addresses))
        {
            throw new ApiError("PARAMETER_INCORRECT", "The host is registered already.");
        }

        return Registry();
    }

    private JsonObject DeleteNs(JsonElement input)
    {
        var domain = Owned(Text(input, "domain_name"));
        var host = ChildHost(domain, Text(input, "ns0"));
        if (!domain.Hosts.TryGetValue(host, out var addresses))
        {
            throw new ApiError("PARAMETER_INCORRECT", "The host is not registered.");
        }

        // As a registry keeps a host in use, a host the domain is delegated to stays.
        if (domain.Nss.Contains(host))
        {
            throw new ApiError("INCORRECT_STATE", "The domain is still delegated to the host.");
        }

        // Without an address the whole host goes; with one, that address, and the host once it has none.
        var address = Text(input, "ns0ip");
        var left = address is null ? [] : addresses.Except(Addresses(address) ?? []).ToArray();
        if (left.Length == addresses.Length)
        {
            throw new ApiError("PARAMETER_INCORRECT", "The host has no such address.");
        }

        if (left.Length == 0)
        {
            domain.Hosts.Remove(host);
        }
        else
        {
            domain.Hosts[host] = left;
        }

        return Registry();
    }

    private JsonObject UpdateContacts(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            domain.Contacts = Contacts(input, domain.Name);
            return new JsonObject { ["result"] = "success" };
        }),
    };

    private JsonObject UpdatePrivatePersonFlag(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            Owned(dname).Private = Number(input, "private_person_flag") is not (null or 0);
            return new JsonObject { ["result"] = "success" };
        }),
    };

    /// <summary>
    /// Prices come only from the zones in the data file, as one fixed table. REG.RU answers the
    /// prices it currently sells at.
    /// </summary>
    private JsonObject GetPrices(JsonElement input)
    {
        RequireCurrency(input);
        var prices = new JsonObject();
        foreach (var (zone, price) in _data.Zones)
        {
            prices[zone] = new JsonObject
            {
                ["reg_price"] = price.RegPrice,
                ["renew_price"] = price.RenewPrice,
                ["reg_min_period"] = price.RegMinPeriod,
                ["reg_max_period"] = price.RegMaxPeriod,
            };
        }

        return new JsonObject { ["currency"] = Currency, ["prices"] = prices };
    }

    /// <summary>
    /// Suggestions here are only the four fixed forms of the cleaned word, checked against the data
    /// file's zones. REG.RU draws its suggestions from its own service.
    /// </summary>
    private JsonObject GetSuggest(JsonElement input)
    {
        var word = new string((Text(input, "word") ?? string.Empty).ToLowerInvariant()
            .Where(letter => char.IsAsciiLetterOrDigit(letter) || letter == '-').ToArray()).Trim('-');
        var asked = Member(input, "tlds") is { ValueKind: JsonValueKind.Array } tlds
            ? tlds.EnumerateArray().Select(tld => tld.ToString().Trim('.').ToLowerInvariant()).ToList()
            : _data.Zones.Keys.ToList();
        var suggestions = new JsonArray();
        foreach (var form in word.Length == 0 ? [] : SuggestionForms)
        {
            var label = string.Format(CultureInfo.InvariantCulture, form, word);
            // A name counts as free where it could be registered now at the ordinary price.
            var free = asked.Where(zone => Normalize($"{label}.{zone}") is { } name
                && Unregistrable(name) is null && !_data.Premium.ContainsKey(name)).ToArray();
            if (free.Length > 0)
            {
                suggestions.Add(new JsonObject { ["name"] = label, ["avail_in"] = new JsonArray([.. free.Select(zone => (JsonNode)zone)]) });
            }
        }

        return new JsonObject { ["suggestions"] = suggestions };
    }

    private JsonObject GetInfo(JsonElement input) => new()
    {
        ["services"] = PerDomain(input, dname => Service(Owned(dname))),
    };

    /// <summary>
    /// Only domains are listed here, and any other service type gives an empty list, while a REG.RU
    /// account also lists its other kinds of services.
    /// </summary>
    private JsonObject GetList(JsonElement input) => new()
    {
        ["services"] = new JsonArray([.. Text(input, "servtype") is null or "domain"
            ? _domains.Values.Select(domain => (JsonNode)Service(domain))
            : []]),
    };

    private JsonObject GetDetails(JsonElement input) => new()
    {
        ["services"] = PerDomain(input, dname => new JsonObject
        {
            ["details"] = new JsonObject([.. Owned(dname).Contacts.Select(field =>
                KeyValuePair.Create(field.Key, (JsonNode?)field.Value))]),
        }),
    };

    private JsonObject Renew(JsonElement input)
    {
        var status = "renew_success";
        var services = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            var period = Period(input, domain.Name);
            var price = _data.Zones[ZoneOf(domain.Name)].RenewPrice * period;
            // Without the funds REG.RU raises a bill and renews nothing.
            if (price > _balance)
            {
                status = "only_bill_created";
                return new JsonObject { ["result"] = "success", ["bill_id"] = ++_lastBill };
            }

            _balance -= price;
            domain.Expires = domain.Expires.AddYears(period);
            return new JsonObject { ["result"] = "success" };
        });
        return new JsonObject { ["services"] = services, ["status"] = status };
    }

    private JsonObject SetAutoRenewFlag(JsonElement input)
    {
        Owned(Text(input, "dname")).AutoRenew = Number(input, "flag_value") is not (null or 0);
        return [];
    }

    /// <summary>
    /// The SOA part always answers a fixed TTL of "1h" here, and record TTLs are not kept at all,
    /// whereas REG.RU reports the zone's own settings.
    /// </summary>
    private JsonObject GetResourceRecords(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname => new JsonObject
        {
            ["rrs"] = new JsonArray([.. Owned(dname).Records.Select(record => (JsonNode)new JsonObject
            {
                ["subname"] = record.Subname,
                ["rectype"] = record.Rectype,
                ["content"] = record.Content,
                ["prio"] = record.Prio,
            })]),
            ["soa"] = new JsonObject { ["ttl"] = "1h" },
        }),
    };

    private JsonObject UpdateRecords(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            // The actions apply in order, each with its own result.
            var results = new JsonArray();
            var actions = Member(input, "action_list") is { ValueKind: JsonValueKind.Array } list ? list.EnumerateArray().ToList() : [];
            foreach (var action in actions)
            {
                var result = new JsonObject { ["action"] = Text(action, "action") };
                try
                {
                    Apply(domain, action);
                    result["result"] = "success";
                }
                catch (ApiError error)
                {
                    result = Error(error);
                    result["action"] = Text(action, "action");
                }

                results.Add(result);
            }

            return new JsonObject { ["result"] = "success", ["action_list"] = results };
        }),
    };

    private JsonObject GetDnssecStatus(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname => new JsonObject
        {
            ["status"] = Owned(dname).Ds.Count > 0 ? "enabled" : "disabled",
        }),
    };

    private JsonObject GetDnssecRecords(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname => new JsonObject
        {
            ["records"] = new JsonArray([.. Owned(dname).Ds.Select(text => (JsonNode)new JsonObject { ["DS"] = text })]),
        }),
    };

    private JsonObject AddDnssecKeys(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            var domain = Owned(dname);
            var entry = Member(input, "domains")!.Value.EnumerateArray().First(item => Text(item, "dname") == dname);
            var records = Member(entry, "ds_records")?.EnumerateArray().Select(text => DsRecord(domain, text.ToString())).ToList();
            if (records is not { Count: > 0 })
            {
                throw new ApiError("PARAMETER_MISSING", "No DS record was given.");
            }

            domain.Ds = records;
            return new JsonObject { ["result"] = "success" };
        }),
    };

    private JsonObject DisableDnssec(JsonElement input) => new()
    {
        ["domains"] = PerDomain(input, dname =>
        {
            Owned(dname).Ds = [];
            return new JsonObject { ["result"] = "success" };
        }),
    };

    private JsonObject GetBalance(JsonElement input)
    {
        RequireCurrency(input);
        return new JsonObject { ["currency"] = Currency, ["prepay"] = _balance };
    }
}
