namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>Builds the REG.RU connection the plug-in's settings name.</summary>
public static class RegRuConnectionFactory
{
    /// <summary>
    /// The connection, or null when the login, the password or the address is blank: the account
    /// is then not configured, and nothing is sent.
    /// </summary>
    public static RegRuConnection? Create(string? accountName, string? apiKey, string? apiUrl) =>
        string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(apiUrl)
            ? null
            : new RegRuConnection(accountName, apiKey, apiUrl);
}
