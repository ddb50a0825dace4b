// Stands in for the Hostpanel SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>
/// A plug-in's bounded HTTP: each step has a time limit, timed on the given clock, and a body has a
/// size limit, so a slow or oversized reply fails as a <see cref="PluginHttpException"/>.
/// </summary>
public sealed class PluginHttp(TimeProvider time)
{
    /// <summary>Sends the request and returns once the reply's headers are in.</summary>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan limit, CancellationToken ct) =>
        BoundAsync(limit, ct, token => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token));

    /// <summary>Reads the whole body, failing with TooLarge once it passes <paramref name="maxBytes"/>.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan limit, CancellationToken ct)
    {
        // A declared length past the cap fails before anything is read.
        if (response.Content.Headers.ContentLength > maxBytes)
        {
            throw new PluginHttpException(PluginHttpFault.TooLarge);
        }

        return BoundAsync(limit, ct, async token =>
        {
            await using var stream = await response.Content.ReadAsStreamAsync(token);
            using var body = new MemoryStream();
            var chunk = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(chunk, token)) > 0)
            {
                // The declared length can lie or be absent, so the bytes read are counted too.
                if (body.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.TooLarge);
                }

                body.Write(chunk, 0, read);
            }

            return body.ToArray();
        });
    }

    /// <summary>Fails with WrongHost when the reply's final address has another host or port than <paramref name="address"/>.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri address)
    {
        // A redirect leaves the final address on the request the reply answers.
        var final = response.RequestMessage?.RequestUri;
        if (final is not null &&
            (!string.Equals(final.Host, address.Host, StringComparison.OrdinalIgnoreCase) || final.Port != address.Port))
        {
            throw new PluginHttpException(PluginHttpFault.WrongHost);
        }
    }

    private async Task<T> BoundAsync<T>(TimeSpan limit, CancellationToken ct, Func<CancellationToken, Task<T>> step)
    {
        using var timer = new CancellationTokenSource(limit, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await step(linked.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Not the caller's cancellation, so the limit (or the client's own timeout) ran out.
            throw new PluginHttpException(PluginHttpFault.Timeout);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.ConnectionFailed, ex);
        }
    }
}

/// <summary>A plug-in HTTP call that failed, and which way.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The HTTP call failed: {fault}.", inner)
{
    /// <summary>Which way the call failed.</summary>
    public PluginHttpFault Fault { get; } = fault;
}
