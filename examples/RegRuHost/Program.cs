// The host's part, as the Hostpanel panel would play it: builds the plug-in's settings, logger and
// transport, creates RegRuRegistrarPlugin and runs the one job named on the command line.
//   dotnet run --project examples/RegRuHost -- <Method> ['<context as JSON>']
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.RegRu.Application;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: RegRuHost <Method> ['<context as JSON>']");
    return 2;
}

// REGRU_USERNAME, REGRU_PASSWORD and REGRU_API_URL become the settings username, password and api_url.
var configuration = new ConfigurationBuilder().AddEnvironmentVariables("REGRU_").Build();
// The log goes to standard error, so standard output holds the result alone.
using var logging = LoggerFactory.Create(builder =>
    builder.AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
using var http = new HttpClient();
var plugin = new RegRuRegistrarPlugin(configuration, logging.CreateLogger<RegRuRegistrarPlugin>(), new Transport(http));

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    WriteIndented = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    Converters = { new JsonStringEnumConverter() },
};
var method = typeof(RegRuRegistrarPlugin).GetMethod(args[0])
    ?? throw new ArgumentException($"RegRuRegistrarPlugin has no job {args[0]}.");
// A job takes its context and a token, or the token alone; the panel fills the context's
// Connection from the same settings the plug-in reads.
var arguments = method.GetParameters().Select(parameter =>
{
    if (parameter.ParameterType == typeof(CancellationToken))
    {
        return (object?)CancellationToken.None;
    }

    var context = JsonNode.Parse(args.Length > 1 ? args[1] : "{}")!.AsObject();
    context["connection"] = JsonSerializer.SerializeToNode(new RegistrarConnection(
        configuration["username"] ?? "", configuration["password"] ?? "", configuration["api_url"] ?? "", null, false), json);
    return context.Deserialize(parameter.ParameterType, json);
}).ToArray();

var job = (Task)method.Invoke(plugin, arguments)!;
await job;
Console.WriteLine(JsonSerializer.Serialize(job.GetType().GetProperty("Result")!.GetValue(job), json));
return 0;

/// <summary>The panel's transport: every call goes out on the one client.</summary>
internal sealed class Transport(HttpClient client) : IPanelTransport
{
    /// <inheritdoc />
    public HttpClient CreateClient() => client;
}
