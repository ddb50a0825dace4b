// Stands in for REG.RU's reseller API, which can't be reached from here: a small working server on
// one in-memory account, written from the plug-in's calls. Start it as the README says.
using System.Globalization;
using RegRuApi;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("RegRu");
var world = RegRuWorld.Load(
    Path.Combine(builder.Environment.ContentRootPath, settings["DataFile"] ?? "world.json"),
    settings["Username"] ?? string.Empty,
    settings["Password"] ?? string.Empty,
    decimal.Parse(settings["Balance"] ?? "0", CultureInfo.InvariantCulture),
    TimeSpan.FromSeconds(double.Parse(settings["TransferDelaySeconds"] ?? "30", CultureInfo.InvariantCulture)),
    TimeProvider.System);

var app = builder.Build();

// Every function is a POST of form fields under the base path, as the plug-in's api_url names it.
app.MapPost((settings["BasePath"] ?? "/api/regru2").TrimEnd('/') + "/{**function}",
    async (string function, HttpRequest request) =>
    {
        var form = await request.ReadFormAsync();
        var reply = world.Call(function, form["username"].ToString(), form["password"].ToString(),
            form["input_data"].ToString());
        return Results.Text(reply.ToJsonString(), "application/json");
    });

app.Run();
