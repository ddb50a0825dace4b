namespace Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

/// <summary>Why Reg.ru could not be reached or trusted to have spoken.</summary>
public enum RegRuUnavailableKind
{
    RateLimited = 1,

    ServerError = 2,

    /// <summary>
    /// Kept apart from Unreachable because a timed-out request may already have been received.
    /// </summary>
    Timeout = 3,

    Unreachable = 4,
}
