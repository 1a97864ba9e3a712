// Stand-in for the shop's customers API that the app's EndpointService calls (the shop cannot be
// reached here): customers kept in shop/customers.json in the data folder, looked up by e-mail
// and created from the query fields the app sends; a request without the right bearer token is
// refused.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShopServer
{
    public static class Program
    {
        /// <summary>
        /// dotnet ShopServer.dll URL: SHOP_TOKEN names the token, BELNONO_DATA the data folder.
        /// </summary>
        public static Task Main(string[] args) =>
            Create(args.FirstOrDefault() ?? "http://127.0.0.1:5080",
                   Environment.GetEnvironmentVariable("SHOP_TOKEN") ?? throw new ArgumentException("SHOP_TOKEN is not set"),
                   Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data").RunAsync();

        public static WebApplication Create(string url, string token, string dataFolder)
        {
            var app = WebApplication.CreateBuilder().Build();
            app.Urls.Add(url);
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(dataFolder, "shop")).FullName, "customers.json");
            var fileLock = new object();

            JsonArray Read() => File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();

            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.Authorization != $"Bearer {token}")
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(new { code = "unauthorized", message = "Wrong or missing token" });
                    return;
                }
                await next();
            });

            app.MapGet("/customers", (string email) =>
            {
                lock (fileLock)
                {
                    return Results.Text(new JsonArray(Read().Where(x => string.Equals((string)x["email"], email, StringComparison.OrdinalIgnoreCase))
                                                            .Select(x => x.DeepClone())
                                                            .ToArray()).ToJsonString(), "application/json");
                }
            });

            app.MapPost("/customers", (string email, string? first_name, string? last_name) =>
            {
                lock (fileLock)
                {
                    var customers = Read();
                    if (string.IsNullOrEmpty(email) || customers.Any(x => string.Equals((string)x["email"], email, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Results.BadRequest(new { code = "registration-error-email-exists", message = "The e-mail is missing or registered already" });
                    }
                    var customer = new JsonObject
                    {
                        ["id"] = customers.Select(x => (long)x["id"]).DefaultIfEmpty(0).Max() + 1,
                        ["email"] = email,
                        ["first_name"] = first_name,
                        ["last_name"] = last_name,
                        ["avatar_url"] = null
                    };
                    customers.Add(customer);
                    File.WriteAllText(file, customers.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                    return Results.Text(customer.ToJsonString(), "application/json", statusCode: StatusCodes.Status201Created);
                }
            });
            return app;
        }
    }
}
