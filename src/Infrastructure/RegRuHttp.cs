/*
 * Sends one RegRu API call as an HTTP POST and returns its status and UTF-8 body. SendAsync builds
 * the form, sends it through a client from the panel transport via PluginHttp, and passes the
 * response and requested address to PluginHttp.EnsureFinalHost. It then reads the body up to
 * RegRuLimits.MaxResponseBytes. One deadline covers both the send and the read.
 * PluginHttpException faults are mapped to the plugin's own unavailable and unexpected-reply
 * exceptions.
 */
using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.RegRu.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure;

/// <summary>
/// Posts one RegRu call to its endpoint as form-urlencoded credentials, with an optional JSON body.
/// </summary>
internal sealed class RegRuHttp
{
    private const string UsernameField = "username";
    private const string PasswordField = "password";
    private const string InputFormatField = "input_format";
    private const string InputDataField = "input_data";
    private const string OutputFormatField = "output_format";
    private const string Json = "json";

    private readonly IPanelTransport _transport;
    private readonly PluginHttp _http;
    /// <summary>
    /// Total time budget for a whole call, shared by the send and the body read rather than granted
    /// to each.
    /// </summary>
    private readonly TimeSpan _deadline;
    private readonly TimeProvider _time;

    public RegRuHttp(IPanelTransport transport, TimeSpan deadline, TimeProvider time)
    {
        _transport = transport;
        _http = new PluginHttp(time);
        _deadline = deadline;
        _time = time;
    }

    public async Task<RegRuReply> SendAsync(
        RegRuConnection connection,
        string function,
        string? inputJson,
        CancellationToken ct)
    {
        var address = new Uri(RegRuEndpoints.Url(connection, function));
        // Taken before the send, so the read only gets what the send left: with a 30 s deadline
        // and a 12 s send, the read gets 18 s.
        var started = _time.GetTimestamp();
        try
        {
            var client = _transport.CreateClient();
            using var request = Build(connection, address, inputJson);
            using var response = await _http.SendAsync(client, request, Remaining(started), ct);
            PluginHttp.EnsureFinalHost(response, address);
            // Checked before the body is read, so these statuses never have their body read, while
            // any other status, including 4xx codes other than 408 and 429, reaches the caller
            // with its body.
            if (RegRuStatuses.UnavailableKind(response.StatusCode) is { } status)
            {
                throw new RegRuUnavailableException(status, (int)response.StatusCode);
            }
            var bytes = await _http.ReadBoundedAsync(
                response,
                RegRuLimits.MaxResponseBytes,
                Remaining(started),
                ct);
            return new RegRuReply(response.StatusCode, Encoding.UTF8.GetString(bytes));
        }
        catch (PluginHttpException exception)
        {
            // Only PluginHttpException is translated; any other exception propagates unchanged.
            throw Translate(exception);
        }
    }

    private TimeSpan Remaining(long started)
    {
        var remaining = _deadline - _time.GetElapsedTime(started);
        // Never returns zero or a negative span: at a 30 s deadline with 31 s elapsed the
        // difference is -1 s, so one tick is returned and the next step times out almost at once.
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.FromTicks(1);
    }

    /// <summary>
    /// TooLarge and WrongHost mean a reply arrived but cannot be used; Timeout and every other
    /// fault are treated as RegRu being unavailable, with Unreachable as the catch-all.
    /// </summary>
    private static Exception Translate(PluginHttpException exception) => exception.Fault switch
    {
        PluginHttpFault.TooLarge => new RegRuUnexpectedReplyException(RegRuUnexpectedKind.TooLarge),
        PluginHttpFault.WrongHost => new RegRuUnexpectedReplyException(RegRuUnexpectedKind.WrongHost),
        PluginHttpFault.Timeout => new RegRuUnavailableException(RegRuUnavailableKind.Timeout),
        _ => new RegRuUnavailableException(RegRuUnavailableKind.Unreachable)
    };

    private static HttpRequestMessage Build(RegRuConnection connection, Uri address, string? inputJson)
    {
        // Capacity fits calls with credentials only; calls with input JSON grow the list to five
        // entries.
        var form = new List<KeyValuePair<string, string>>(capacity: 3)
        {
            new(UsernameField, connection.Username),
            new(PasswordField, connection.Password),
            new(OutputFormatField, Json)
        };
        // output_format is always JSON, but input_format and input_data are sent only when there
        // is an input body.
        if (inputJson is not null)
        {
            form.Add(new KeyValuePair<string, string>(InputFormatField, Json));
            form.Add(new KeyValuePair<string, string>(InputDataField, inputJson));
        }
        return new HttpRequestMessage(HttpMethod.Post, address) { Content = new FormUrlEncodedContent(form) };
    }
}

/// <summary>The HTTP status and body of one RegRu response, read only in full and within the size limit.</summary>
internal sealed record RegRuReply(HttpStatusCode Status, string Body);
