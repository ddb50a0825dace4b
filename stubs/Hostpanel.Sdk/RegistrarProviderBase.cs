// Stands in for the Hostpanel SDK, which no registry serves.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base the panel's registrar plug-ins derive from; it holds the plug-in's settings.</summary>
public abstract class RegistrarProviderBase
{
    private readonly IConfiguration _configuration;

    /// <summary>Creates the provider under its id, over the settings the panel gives it.</summary>
    protected RegistrarProviderBase(string id, IConfiguration configuration, ILogger logger)
    {
        _configuration = configuration;
    }

    /// <summary>The plug-in's setting under <paramref name="key"/>, or an empty string when it is not set.</summary>
    protected string GetConfig(string key) => _configuration[key] ?? string.Empty;
}
