/*
 * Holds a domain's name, service state and optional creation and expiry times.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuDomain(
    string Name,
    RegRuServiceState State,
    DateTimeOffset? CreatedAt,
    DateTimeOffset? ExpiresAt)
{
    /// <summary>
    /// True only for Active or Suspended; any other state gives false.
    /// </summary>
    public bool IsHeld => State is RegRuServiceState.Active or RegRuServiceState.Suspended;
}
