using System.Text.Json;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// Turns the documented shapes of <c>get_contact_info</c> into the SDK's holder record, picking
/// the spelling the answer holds.
/// </summary>
/// <remarks>
/// The holder is answered in one of two spellings: the <c>o_</c>-prefixed fields for the
/// international form, the plain fields for the Russian form. Which fields the answer holds
/// decides which is read.
/// </remarks>
internal static class RegRuContactReader
{
    /// <summary>
    /// Reads the holder off a <c>get_contact_info</c> reply, picking whichever spelling the
    /// answer holds.
    /// </summary>
    /// <param name="answer">The successful <c>get_contact_info</c> answer.</param>
    /// <returns>The holder, or <see langword="null"/> when the service is not found.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The answer in neither spelling.</exception>
    public static RegistrarContact? Read(JsonElement answer)
    {
        var service = RegRuItems.Single(answer, "services");
        var outcome = RegRuItems.OutcomeOf(service);
        // A missing service is an answer, not an error, and reads as no holder.
        if (outcome == RegRuOutcome.NotFound)
        {
            return null;
        }

        if (outcome != RegRuOutcome.Accepted || !RegRuJson.TryGet(service, "details", out var details))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        }

        // The international spelling is tried first, so an answer carrying both spellings reads as
        // international. Either name part alone is enough to pick it.
        if (RegRuJson.ReadString(details, "o_first_name") is not null
            || RegRuJson.ReadString(details, "o_last_name") is not null)
        {
            return ReadInternational(details);
        }

        // The Russian spelling is chosen by a person or an org field. An answer with neither
        // spelling is unreadable.
        if (RegRuJson.ReadString(details, "person") is not null || RegRuJson.ReadString(details, "org") is not null)
        {
            return ReadRussian(details);
        }

        throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
    }

    /// <summary>
    /// Reads an international holder out of the <c>o_</c>-prefixed spelling.
    /// </summary>
    private static RegistrarContact ReadInternational(JsonElement details)
    {
        // A company of "Private Person" is read as no company, like a blank one.
        var company = RegRuJson.ReadString(details, "o_company");
        return new RegistrarContact(
            Text(details, "o_first_name"),
            Text(details, "o_last_name"),
            string.IsNullOrWhiteSpace(company) || company == "Private Person" ? null : company,
            Text(details, "o_email"),
            Text(details, "o_phone"),
            Text(details, "o_addr"),
            null,
            Text(details, "o_city"),
            Text(details, "o_state"),
            Text(details, "o_postcode"),
            Text(details, "o_country_code"));
    }

    /// <summary>
    /// Reads a Russian holder out of the plain spelling. The person name is one space-separated
    /// string; its first word is taken as the first name and its last word as the last name, and
    /// any words between them are dropped.
    /// </summary>
    private static RegistrarContact ReadRussian(JsonElement details)
    {
        var company = RegRuJson.ReadString(details, "org");
        // Empty entries are removed, so runs of spaces give no empty names. "A B C" gives first
        // "A" and last "C". A single word gives an empty last name.
        var parts = Text(details, "person").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The plain spelling has no state or postcode fields, so both stay empty.
        return new RegistrarContact(
            parts.Length > 0 ? parts[0] : string.Empty,
            parts.Length > 1 ? parts[^1] : string.Empty,
            string.IsNullOrWhiteSpace(company) ? null : company,
            Text(details, "e_mail"),
            Text(details, "phone"),
            Text(details, "p_addr"),
            null,
            Text(details, "p_addr_city"),
            string.Empty,
            string.Empty,
            Text(details, "country"));
    }

    /// <summary>
    /// Reads one text field, empty when it is absent, rather than letting a missing item make
    /// the whole holder unreadable.
    /// </summary>
    private static string Text(JsonElement details, string name) => RegRuJson.ReadString(details, name) ?? string.Empty;
}
