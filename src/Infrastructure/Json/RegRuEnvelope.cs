using System.Text.Json;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Json;

/// <summary>
/// One parsed official-API JSON envelope: a successful reply carries an <c>answer</c>, an
/// erroring one a <c>result</c> of <c>"error"</c> and an <c>error_code</c>.
/// </summary>
internal sealed class RegRuEnvelope : IDisposable
{
    private readonly JsonDocument _document;

    private RegRuEnvelope(JsonDocument document, string? errorCode)
    {
        // From here the envelope owns the document and releases it in Dispose. Answer elements
        // must not be used after that.
        _document = document;
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Gets whether the envelope reports a successful operation.
    /// </summary>
    public bool IsSuccess => ErrorCode is null;

    /// <summary>
    /// Gets the envelope's error code, or <see langword="null"/> when it succeeded.
    /// </summary>
    public string? ErrorCode { get; }

    /// <summary>
    /// Gets the envelope's answer element, empty when the envelope carries none.
    /// </summary>
    public JsonElement Answer => RegRuJson.TryGet(_document.RootElement, "answer", out var answer)
        ? answer
        : default;

    /// <summary>
    /// Reads, parses and settles one reply's envelope.
    /// </summary>
    /// <param name="reply">The received reply.</param>
    /// <returns>The parsed envelope, successful or erroring.</returns>
    /// <exception cref="RegRuUnexpectedReplyException">
    /// The reply is not a readable API envelope, or its error code is not one that settles here.
    /// </exception>
    public static RegRuEnvelope Read(RegRuReply reply)
    {
        // A non-success transport status is refused before the body is parsed.
        if (!RegRuStatuses.IsSuccess(reply.Status))
        {
            throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.UnexpectedStatus, (int)reply.Status);
        }

        var document = RegRuJson.Parse(reply.Body);
        // Until the envelope takes the document over, any failure disposes it before rethrowing,
        // so it is not left open.
        try
        {
            var result = RegRuJson.ReadString(document.RootElement, "result");
            if (result == "success")
            {
                return new RegRuEnvelope(document, null);
            }

            // A body whose result is neither "success" nor "error" is not an API reply.
            if (result != "error")
            {
                throw new RegRuUnexpectedReplyException(RegRuUnexpectedKind.NotApi);
            }

            // A missing code becomes empty. The envelope still reads as failed, because IsSuccess
            // tests only for null.
            var code = RegRuJson.ReadString(document.RootElement, "error_code") ?? string.Empty;
            // Codes not settled here leave by exception. Only settled codes produce an erroring
            // envelope.
            RegRuErrors.ThrowIfNotSettled(code);
            return new RegRuEnvelope(document, code);
        }
        catch
        {
            document.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Releases the underlying parsed document.
    /// </summary>
    public void Dispose() => _document.Dispose();
}
