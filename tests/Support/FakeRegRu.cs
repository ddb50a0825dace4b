using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.RegRu.Application;

namespace Renrelia.Hostpanel.Plugins.RegRu.Tests.Support;

/// <summary>One call the plug-in sent: the function, its form fields and its input_data.</summary>
internal sealed record SentCall(string Function, IReadOnlyDictionary<string, string> Form, JsonNode? Input);

/// <summary>
/// REG.RU as a test scripts it: each function answers the JSON the test gives, in order, and
/// every call is recorded, so the plug-in's client, HTTP, envelope and readers all run.
/// </summary>
internal sealed class FakeRegRu : HttpMessageHandler, IPanelTransport
{
    public const string ApiUrl = "https://api.test/api/regru2";

    /// <summary>
    /// One queue per function name; a function with no entry makes SendAsync throw.
    /// </summary>
    private readonly Dictionary<string, Queue<Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>>>> _replies = [];

    public List<SentCall> Sent { get; } = [];

    public IEnumerable<string> Functions => Sent.Select(call => call.Function);

    /// <summary>The function answers success with this answer; the last answer given repeats.</summary>
    public FakeRegRu Answer(string function, string answer) =>
        Reply(function, $$"""{"result":"success","answer":{{answer}}}""");

    /// <summary>The function answers an error with this code.</summary>
    public FakeRegRu Fail(string function, string code) =>
        Reply(function, $$"""{"result":"error","error_code":"{{code}}","error_text":"test"}""");

    /// <summary>
    /// RequestMessage is set so the response points back at the request it answers, as a real
    /// client response would.
    /// </summary>
    public FakeRegRu Reply(string function, string body, HttpStatusCode status = HttpStatusCode.OK) =>
        Respond(function, (request, _) => Task.FromResult(new HttpResponseMessage(status)
        {
            RequestMessage = request,
            Content = new StringContent(body, Encoding.UTF8, "application/json"),
        }));

    public FakeRegRu Respond(string function, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> reply)
    {
        if (!_replies.TryGetValue(function, out var queue))
        {
            // The queue is made on the first reply scripted for a function; later replies join it
            // in order.
            _replies[function] = queue = new Queue<Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>>>();
        }

        queue.Enqueue(reply);
        return this;
    }

    /// <summary>The input_data of the one call made to <paramref name="function"/>.</summary>
    public JsonNode Input(string function) => Sent.Single(call => call.Function == function).Input!;

    /// <summary>
    /// disposeHandler is false, so disposing a client leaves the fake, its queues and its Sent list
    /// usable for the test's checks.
    /// </summary>
    public HttpClient CreateClient() => new(this, disposeHandler: false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var function = request.RequestUri!.AbsolutePath["/api/regru2/".Length..];
        var form = HttpUtility.ParseQueryString(await request.Content!.ReadAsStringAsync(ct));
        // ParseQueryString has already URL-decoded the fields.
        var fields = form.AllKeys.ToDictionary(key => key!, key => form[key]!);
        // input_data is parsed as JSON when present and left null when the form has no such field.
        Sent.Add(new SentCall(function, fields, fields.TryGetValue("input_data", out var input) ? JsonNode.Parse(input) : null));
        if (!_replies.TryGetValue(function, out var queue))
        {
            throw new InvalidOperationException($"The test gave no answer for {function}.");
        }

        // With replies A then B scripted, the first call dequeues A, and every later call peeks B
        // without removing it.
        return await (queue.Count > 1 ? queue.Dequeue() : queue.Peek())(request, ct);
    }
}

/// <summary>The plug-in as the panel builds it, over a scripted REG.RU.</summary>
internal static class Build
{
    public static readonly RegistrarConnection Connection = new("reseller", "secret", FakeRegRu.ApiUrl, null, false);

    public static readonly RegistrarContact Person = new("Ivan", "Petrov", null, "ivan@example.org", "+7.4951234567",
        "Tverskaya 1", null, "Moscow", "Moscow", "101000", "RU");

    public static readonly RegistrarRoleContacts NoRoles = new(null, null, null);

    public static readonly IReadOnlyDictionary<string, string> RussianPerson = new Dictionary<string, string>
    {
        ["person_r"] = "Петров Иван", ["passport"] = "4510 123456", ["birth_date"] = "1990-05-17",
    };

    /// <summary>
    /// The password defaults to the ApiKey that Connection carries; time defaults to the system
    /// clock.
    /// </summary>
    public static RegRuRegistrarPlugin Plugin(FakeRegRu fake, TimeProvider? time = null, string password = "secret")
    {
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["username"] = "reseller", ["password"] = password, ["api_url"] = FakeRegRu.ApiUrl,
        }).Build();
        return new RegRuRegistrarPlugin(settings, NullLogger<RegRuRegistrarPlugin>.Instance, fake,
            TimeSpan.FromSeconds(5), time ?? TimeProvider.System);
    }

    /// <summary>
    /// The domain's id and name are the same string.
    /// </summary>
    public static RegistrarDomain Named(string name) => new(name, name);

    public static RegistrarDomainContext On(string name) => new(Connection, Named(name));
}
