/*
 * Supplies the two default nameservers and checks that a list is sendable: one to four entries,
 * none null or blank, so empty or five-entry lists fail.
 */
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuNameserverHost(string Name, IReadOnlyList<string> Addresses);

public static class RegRuNameservers
{
    public const int MaxCount = 4;

    public static IReadOnlyList<string> Default { get; } = ["ns1.reg.ru", "ns2.reg.ru"];

    public static bool AreSendable(IReadOnlyList<string> nameservers)
    {
        return nameservers.Count is >= 1 and <= MaxCount
            && nameservers.All(name => !string.IsNullOrWhiteSpace(name));
    }
}
