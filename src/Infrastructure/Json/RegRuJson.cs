using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// The JSON an answer comes in, read to the member rather than bound to a type: which members an answer carries
/// changes between packages, and a bound type would turn any added member into an answer that no longer binds.
/// </summary>
internal static class RegRuJson
{
    // The wire spells members in lower snake case and leaves members without a value out.
    private static readonly JsonSerializerOptions WriteOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>Serialises one value as written to the wire.</summary>
    public static string Write<T>(T value) => JsonSerializer.Serialize(value, WriteOptions);

    /// <summary>
    /// The body read as one JSON document; a body that is not one is no answer of the API.
    /// </summary>
    public static JsonDocument Parse(string body)
    {
        try
        {
            // An empty or malformed body throws JsonException here. The caller owns the returned
            // document and must dispose it.
            return JsonDocument.Parse(body);
        }
        catch (JsonException)
        {
            // Some service's page, or a plain-text refusal: no JSON document, so nothing to read it by.
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.NotApi);
        }
    }

    /// <summary>
    /// Whether the element is an object that has the member with a value present; a member present and null
    /// counts as absent.
    /// </summary>
    public static bool TryGet(JsonElement element, string name, out JsonElement member)
    {
        member = default;
        // The kind is checked first because TryGetProperty throws on an element that is not an
        // object.
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out member) && member.ValueKind != JsonValueKind.Null;
    }

    /// <summary>The member's text; nothing when the member carries none.</summary>
    public static string? ReadString(JsonElement element, string name) =>
        TryGet(element, name, out var member) && member.ValueKind == JsonValueKind.String ? member.GetString() : null;

    /// <summary>
    /// The member's whole number, read whether the member holds it as a number or as text: the same member comes
    /// both ways in some packages, and a reader that took only the one reported the value absent when the account
    /// wrote it down the other way.
    /// </summary>
    public static int? ReadInt(JsonElement element, string name)
    {
        // A fraction or an out-of-range number reads as null; 1.5 and 2147483648 are examples.
        // Text may carry a sign but no spaces, so "-5" reads but " 5" does not.
        return TryGet(element, name, out var member)
            ? member.ValueKind switch
            {
                JsonValueKind.Number when member.TryGetInt32(out var number) => number,
                JsonValueKind.String when int.TryParse(member.GetString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var parsed) =>
                    parsed,
                _ => null,
            }
            : null;
    }

    /// <summary>The member's number, read whether the member holds it as a number or as text.</summary>
    public static decimal? ReadDecimal(JsonElement element, string name)
    {
        // In text only a point separates the decimals, so "1.5" reads and "1,5" reads as null.
        return TryGet(element, name, out var member)
            ? member.ValueKind switch
            {
                JsonValueKind.Number when member.TryGetDecimal(out var number) => number,
                JsonValueKind.String when decimal.TryParse(member.GetString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var parsed) =>
                    parsed,
                _ => null,
            }
            : null;
    }

    /// <summary>The member's yes/no, read whether the member holds it as true/false, 1/0, or the words of either.</summary>
    public static bool? ReadFlag(JsonElement element, string name)
    {
        if (!TryGet(element, name, out var member))
        {
            return null;
        }

        // Any whole number other than 0 is true, so 2 reads as true. Text must be lower case
        // exactly, so "True" and "yes" read as null.
        return member.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number when member.TryGetInt32(out var number) => number != 0,
            JsonValueKind.String => member.GetString() switch
            {
                "1" or "true" => true,
                "0" or "false" => false,
                _ => null,
            },
            _ => null,
        };
    }

    /// <summary>
    /// The member's entries when the member is an array; an empty list when it is absent or of another kind.
    /// </summary>
    public static IReadOnlyList<JsonElement> ReadArray(JsonElement element, string name)
    {
        if (!TryGet(element, name, out var member) || member.ValueKind != JsonValueKind.Array)
        {
            // Callers cannot tell an absent member from an empty array.
            return [];
        }

        // These entries belong to the same document, so they can be read only until that document
        // is disposed.
        var entries = new List<JsonElement>();
        foreach (var entry in member.EnumerateArray())
        {
            entries.Add(entry);
        }

        return entries;
    }
}
