using System.Text.Json;

using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// The reading of one operation's item, named in one place rather than repeated per operation: the reply nests its
/// payload under the requested element's name, with an item per name asked for, and the account's decision read
/// at the same spot for every operation that asks.
/// </summary>
internal static class RegRuItems
{
    /// <summary>
    /// The operation's first item: a reply with none cannot be read as an answer to the thing asked.
    /// </summary>
    public static JsonElement Single(JsonElement answer, string member)
    {
        // An absent member, a member of another kind, and an empty array all throw alike. Only the
        // first item is read, and any further items are ignored.
        var items = RegRuJson.ReadArray(answer, member);
        if (items.Count == 0)
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableAnswer);
        }

        return items[0];
    }

    /// <summary>
    /// What an item's code says: the code translated into the contract when there is one, and the member's own
    /// result word read otherwise.
    /// </summary>
    public static RegRuOutcome OutcomeOf(JsonElement item)
    {
        var code = RegRuJson.ReadString(item, "error_code");
        // An empty code counts as no code. Unsettled codes throw before the translation, so they
        // never read as Declined.
        if (!string.IsNullOrEmpty(code))
        {
            RegRuErrors.ThrowIfNotSettled(code);
            return RegRuErrors.OutcomeFor(code);
        }

        var result = RegRuJson.ReadString(item, "result");
        // An absent result reads as Accepted. The comparison is exact, so "Success" reads as
        // Declined.
        return result is null or "success" or "Available" ? RegRuOutcome.Accepted : RegRuOutcome.Declined;
    }
}
