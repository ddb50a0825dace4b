// Stands in for the Hostpanel SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plug-in that reports its own health.</summary>
public interface IPluginStatus : IPlugin
{
    /// <summary>Checks the plug-in and reports how it stands.</summary>
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

/// <summary>A plug-in's health and the resource key of its reason.</summary>
public sealed record PluginStatusReport(PluginHealth Health, string ReasonKey);
