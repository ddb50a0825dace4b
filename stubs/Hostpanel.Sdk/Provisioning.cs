// Stands in for the Hostpanel SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The panel's outgoing HTTP, handed to a plug-in.</summary>
public interface IPanelTransport
{
    /// <summary>A client for one call.</summary>
    HttpClient CreateClient();
}

/// <summary>How a connection test ended.</summary>
public sealed record PanelConnectionTestResult
{
    private PanelConnectionTestResult(bool isConnected, PanelConnectionOutcome? outcome)
    {
        IsConnected = isConnected;
        Outcome = outcome;
    }

    /// <summary>Whether the connection answered.</summary>
    public bool IsConnected { get; }

    /// <summary>Why it failed; null when it answered.</summary>
    public PanelConnectionOutcome? Outcome { get; }

    /// <summary>The connection answered.</summary>
    public static PanelConnectionTestResult Connected() => new(true, null);

    /// <summary>The connection failed for <paramref name="outcome"/>.</summary>
    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(false, outcome);
}
