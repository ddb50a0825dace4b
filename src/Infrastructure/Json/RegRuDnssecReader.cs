using System.Globalization;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// Turns the documented shapes of <c>get_dnssec_records</c> into the SDK's delegation records,
/// and DS record text back into one.
/// </summary>
internal static class RegRuDnssecReader
{
    private const string DsType = "DS";

    /// <summary>
    /// The key tag, algorithm and digest type come before the digest, in that order.
    /// </summary>
    private const int NumbersBeforeDigest = 3;

    /// <summary>
    /// Reads the delegation status off a <c>get_dnssec_records</c> answer and its domain entry.
    /// </summary>
    /// <param name="answer">The successful <c>get_dnssec_records</c> answer.</param>
    /// <returns>The outcome the entry settled and, for an accepted one, its delegation status.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">
    /// The answer carries no readable domain entry.
    /// </exception>
    public static (RegRuOutcome Outcome, string? Status) ReadStatus(JsonElement answer)
    {
        var entry = RegRuItems.Single(answer, "domains");
        var outcome = RegRuItems.OutcomeOf(entry);
        // A status is read only for an accepted entry. Other outcomes carry a null status, so
        // callers must check the outcome first.
        return outcome == RegRuOutcome.Accepted
            ? (outcome, RegRuJson.ReadString(entry, "status"))
            : (outcome, null);
    }

    /// <summary>
    /// Reads the delegated DS records out of a <c>get_dnssec_records</c> answer.
    /// </summary>
    /// <param name="answer">The successful <c>get_dnssec_records</c> answer.</param>
    /// <returns>Every delegation the zone carries, in the order the registrar hold them.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">
    /// The answer carries no readable domain entry or a malformed DS record.
    /// </exception>
    public static RegRuRead<IReadOnlyList<RegistrarDsRecord>> ReadRecords(JsonElement answer)
    {
        var entry = RegRuItems.Single(answer, "domains");
        var outcome = RegRuItems.OutcomeOf(entry);
        if (outcome != RegRuOutcome.Accepted)
        {
            return RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Refused(outcome);
        }

        var records = new List<RegistrarDsRecord>();
        // One malformed record throws and fails the whole read instead of giving a partial list.
        records.AddRange(RegRuJson.ReadArray(entry, "records").Select(ReadRecord));
        return RegRuRead<IReadOnlyList<RegistrarDsRecord>>.Found(records);
    }

    /// <summary>
    /// Writes one DS record in the given domain's zone, in zone-file form.
    /// </summary>
    /// <param name="domain">The delegated domain.</param>
    /// <param name="record">The delegation.</param>
    /// <returns>The record's text, like the registrar's own reply names it.</returns>
    public static string Write(RegRuDomainName domain, RegistrarDsRecord record) =>
        FormattableString.Invariant(
            $"{domain.Full}. IN {DsType} {record.KeyTag} {record.Algorithm} {record.DigestType} {record.Digest}");

    /// <summary>
    /// Reads one DS record out of its text.
    /// </summary>
    /// <param name="text">The record text, somewhere amid the rest of its owner and form.</param>
    /// <param name="record">The parsed delegation, or empty when the text is not one.</param>
    /// <returns>Whether a record was found and read.</returns>
    public static bool TryParse(string text, out RegistrarDsRecord record)
    {
        // Set first so that every false return leaves an all-zero record.
        record = new RegistrarDsRecord(0, 0, 0, string.Empty);
        var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // The owner and class in front of DS vary, so the type token is searched for instead of
        // counted from the start. The match ignores case.
        var marker = Array.FindIndex(parts, part => string.Equals(part, DsType, StringComparison.OrdinalIgnoreCase));
        // After the marker there must be three numbers and at least one digest token.
        // "example.com. IN DS 12345 13 2 ABCD" has its marker at 2 and seven parts, which is the
        // minimum 2 + 3 + 2.
        if (marker < 0 || parts.Length < marker + NumbersBeforeDigest + 2)
        {
            return false;
        }

        var numbers = new int[NumbersBeforeDigest];
        for (var index = 0; index < NumbersBeforeDigest; index++)
        {
            // NumberStyles.None accepts digits only, so a sign, a separator or a too-large value
            // rejects the record.
            if (!int.TryParse(parts[marker + 1 + index], NumberStyles.None, CultureInfo.InvariantCulture,
                    out numbers[index]))
            {
                return false;
            }
        }

        // A digest split by spaces is joined back into one string.
        var digest = string.Concat(parts[(marker + 1 + NumbersBeforeDigest)..]);
        // The key tag must fit 16 bits (0 to 65535). The digest must be all hex, and it is stored
        // upper-case.
        if (numbers[0] > ushort.MaxValue || !digest.All(Uri.IsHexDigit))
        {
            return false;
        }

        record = new RegistrarDsRecord(numbers[0], numbers[1], numbers[2], digest.ToUpperInvariant());
        return true;
    }

    /// <summary>
    /// Reads one delegated record out of a DS entry, refusing one without the delegation itself.
    /// </summary>
    /// <param name="entry">One DS entry.</param>
    /// <returns>The delegation.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">The entry carries no readable record.</exception>
    private static RegistrarDsRecord ReadRecord(JsonElement entry)
    {
        var text = RegRuJson.ReadString(entry, DsType);
        if (text is null || !TryParse(text, out var record))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnreadableDnssec);
        }

        return record;
    }
}
