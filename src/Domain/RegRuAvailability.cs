/*
 * Pairs an availability state with a premium quote that defaults to null.
 */
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuAvailability(RegRuAvailabilityState State, RegRuPremiumQuote? Premium = null);
