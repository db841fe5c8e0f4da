// Stand-in for the office REST API, which can't be had here: it keeps the tables "Schulhaus" and
// "user" as JSON records in memory and serves the menu items from menu.json. It listens on the
// address that src/appsettings.json names (Appsettings:API) and refuses any other ApiKey with 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
var settings = builder.Configuration.GetSection("Appsettings");
var app = builder.Build();
app.Urls.Add(new Uri(settings["API"]).GetLeftPart(UriPartial.Authority));

var tables = new Dictionary<string, List<JsonObject>> { ["Schulhaus"] = new(), ["user"] = new() };
var menu = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "menu.json")));

app.Use(async (context, next) =>
{
    if (context.Request.Headers["ApiKey"] != settings["ApiKey"])
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    else
        await next();
});

app.MapGet("/api/MenuItem/{usertype}", (string usertype) => menu[usertype] is JsonNode items ? Results.Ok(items) : Results.NotFound());

app.MapGet("/api/{table}", (string table) =>
{
    lock (tables)
        return tables.TryGetValue(table, out var rows) ? Results.Ok(rows) : Results.NotFound();
});

app.MapPost("/api/{table}", (string table, JsonObject record) =>
{
    lock (tables)
    {
        if (!tables.TryGetValue(table, out var rows))
            return Results.NotFound();
        record["ID"] = rows.Select(r => (int)r["ID"]).DefaultIfEmpty().Max() + 1;
        rows.Add(record);
        return Results.Ok(record);
    }
});

app.MapPut("/api/{table}/{id:int}", (string table, int id, JsonObject record) =>
{
    lock (tables)
    {
        int index = tables.TryGetValue(table, out var rows) ? rows.FindIndex(r => (int)r["ID"] == id) : -1;
        if (index < 0)
            return Results.NotFound();
        record["ID"] = id;
        rows[index] = record;
        return Results.Ok(record);
    }
});

app.MapDelete("/api/{table}/{id:int}", (string table, int id) =>
{
    lock (tables)
        return tables.TryGetValue(table, out var rows) && rows.RemoveAll(r => (int)r["ID"] == id) > 0 ? Results.Ok() : Results.NotFound();
});

app.Run();
