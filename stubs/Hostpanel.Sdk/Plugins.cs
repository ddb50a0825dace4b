// Stands in for the Hostpanel SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins;

/// <summary>The base every plug-in interface of the panel shares.</summary>
public interface IPlugin
{
}
