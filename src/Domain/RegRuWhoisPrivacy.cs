using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>Whether the whois privacy of REG.RU is offered for a zone, and whether the plugin may decide it.</summary>
public static class RegRuWhoisPrivacy
{
    /// <summary>True when the switch is offered for the domain with that registrant behind it.</summary>
    /// <param name="domain">The domain.</param>
    /// <param name="registrant">The contact the registry owns it under.</param>
    public static bool IsOfferedFor(RegRuDomainName domain, RegistrarContact registrant)
    {
        // Both checks need the Russian zone. With an organisation as registrant, the switch exists
        // for the zone but is not offered.
        return domain.IsRussianZone && !RegRuExtendedAttributes.IsOrganization(registrant);
    }

    /// <summary>True when the zone has the switch at all, so the plugin answers with it rather than leaving it off.</summary>
    /// <param name="domain">The domain.</param>
    public static bool ExistsFor(RegRuDomainName domain)
    {
        // Unlike IsOfferedFor, the registrant plays no part here.
        return domain.IsRussianZone;
    }
}
