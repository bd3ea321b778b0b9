// Stand-in for the product's web server: the endpoints LoginSvc calls; data in serverdata.json, each value overridable by configuration.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Server
{
    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Credentials
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public static class ServerApp
    {
        private static readonly string[] Links =
        {
            "LastAppVersionWin", "LastAppVersionMac", "LastAppVersionMacSil",
            "AppDownloadPathWin", "AppDownloadPathMac", "AppDownloadPathMacSil"
        };

        public static string PassHash(string password) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""))).ToLowerInvariant();

        /// <summary>Builds the server; args as on its command line (--urls, --Users:0:Password=x, --ArcGisKey=...). Default http://127.0.0.1:5080.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // The data file first, then the command line again so it overrides the file.
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "serverdata.json")).AddCommandLine(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var config = app.Configuration;
            User[] Users() => config.GetSection("Users").Get<User[]>() ?? Array.Empty<User>();

            app.MapGet("/ping", () => Results.Ok());
            app.MapGet("/time", () => DateTime.UtcNow);
            app.MapGet("/app-links", () => Links.ToDictionary(k => k, k => config[k]));
            app.MapGet("/arcgis-key", () => Results.Json(config["ArcGisKey"]));
            app.MapPost("/auth", (Credentials c) =>
                Users().FirstOrDefault(u => string.Equals(u.Email, c.Email, StringComparison.OrdinalIgnoreCase) && u.Password == c.Password) is { } u
                    ? Results.Ok(new { u.Id, PassHash = PassHash(u.Password) })
                    : Results.Unauthorized());
            app.MapGet("/user-info", (string id, string passHash) =>
                Users().FirstOrDefault(u => u.Id == id && PassHash(u.Password) == passHash) is { } u
                    ? Results.Ok(new { u.Email })
                    : Results.Unauthorized());
            return app;
        }
    }

    public static class Program
    {
        public static void Main(string[] args) => ServerApp.Build(args).Run();
    }
}
