// Stand-in for the metrics service that BradaTra reports to, which can't be had here. It serves
// only the two calls that src/Metrics.cs makes, and listens where --urls says.
using System;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication server = WebApplication.CreateBuilder(args).Build();

server.MapGet("/xiaowei/client/v1/timestamp", () => Results.Json(new { timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }));

server.MapPost("/xiaowei/client/v1/event", async (HttpRequest request) =>
{
    if (!request.Headers.ContainsKey("Authorization"))
    {
        return Results.Json(new { code = 401 });
    }
    string line;
    try
    {
        using (JsonDocument document = JsonDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync()))
        {
            JsonElement body = document.RootElement;
            JsonElement evt = body.GetProperty("event");
            body.GetProperty("device");
            line = $"event: user {body.GetProperty("user")}, app {body.GetProperty("app").GetProperty("id")}, "
                + $"id {evt.GetProperty("id")}, content {evt.GetProperty("content")}, "
                + $"startAt {evt.GetProperty("startAt")}, duration {evt.GetProperty("duration")}";
        }
    }
    catch (Exception)
    {
        return Results.Json(new { code = 400 });
    }
    Console.WriteLine(line);
    return Results.Json(new { code = 201 });
});

server.Run();
