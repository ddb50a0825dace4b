using System.Net;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Infrastructure;

/// <summary>The HTTP side of RegRu's two reply layers: status codes versus the envelope `result`.</summary>
internal static class RegRuStatuses
{
    /// <summary>
    /// A status that means RegRu could not be relied on this time (nothing is known to be wrong), or null when the
    /// status allows success or failure to be read from the body.
    /// </summary>
    public static RegRuUnavailableKind? UnavailableKind(HttpStatusCode status) => (int)status switch
    {
        >= 500 => RegRuUnavailableKind.ServerError,
        (int)HttpStatusCode.TooManyRequests => RegRuUnavailableKind.RateLimited,
        (int)HttpStatusCode.RequestTimeout => RegRuUnavailableKind.Timeout,
        _ => null
    };

    /// <summary>
    /// Any status from 200 up to 299 counts as success. 300 (Ambiguous) and above do not.
    /// </summary>
    public static bool IsSuccess(HttpStatusCode status) => status is >= HttpStatusCode.OK and
        < HttpStatusCode.Ambiguous;
}
