// Stand-in: the maker's web service — host, routing and the plain HTTP endpoints.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHost.Build(args).Run();
        }
    }

    /// <summary>
    /// Builds the web service on a fresh store from seed.json; `--urls http://127.0.0.1:PORT` binds it.
    /// Tests start it with StartAsync/StopAsync and read the store with StoreOf(app).
    /// </summary>
    public static class ServerHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            store.Stopping = app.Lifetime.ApplicationStopping;
            app.Run(context => Handle(store, context));
            return app;
        }

        public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

        /// <summary>Routes on the last path segment(s), so any path prefix before them is accepted.</summary>
        private static async Task Handle(Store store, HttpContext context)
        {
            var segments = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var last = segments.LastOrDefault() ?? string.Empty;
            var before = segments.Length > 1 ? segments[segments.Length - 2] : string.Empty;
            var signalR = Array.FindLastIndex(segments, s => s.Equals("signalr", StringComparison.OrdinalIgnoreCase));
            if (signalR >= 0 && signalR >= segments.Length - 2)
            {
                var basePath = "/" + string.Join("/", segments.Take(signalR + 1));
                await store.SignalR.Handle(context, signalR == segments.Length - 1 ? string.Empty : last, basePath);
                return;
            }
            if (Is(before, "Files"))
            {
                await Files(store, context, Uri.UnescapeDataString(last));
                return;
            }
            if (Is(before, "Widget"))
            {
                await Widget(store, context, Uri.UnescapeDataString(last));
                return;
            }
            context.Items["base"] = BaseUrl(context, segments.Length - 1);
            switch (last.ToUpperInvariant())
            {
                case "EXECUTE":
                case "EXECUTENONQUERY":
                    var body = await ReadJson(context);
                    var (status, result) = store.Execute(JsonText(body, "Method"), JsonText(body, "Ticket"), body?["Parameters"] as JsonObject ?? new JsonObject(), (string)context.Items["base"]);
                    if (status == 200 && last.Equals("ExecuteNonQuery", StringComparison.OrdinalIgnoreCase))
                    {
                        result = new { SUCCESS = true };
                    }
                    await Reply(context, result, status);
                    return;
                case "LOGIN":
                    await Reply(context, store.Login(await ReadJson(context)));
                    return;
                case "CHECKTICKET":
                    await Reply(context, store.CheckTicket(await ReadJson(context)));
                    return;
                case "LOGOUT":
                    await Reply(context, store.Logout(await ReadJson(context)));
                    return;
                case "CHANGEPASSWORD":
                    await Reply(context, store.ChangePassword(await ReadJson(context)));
                    return;
                case "CHECKCONNECTION":
                    await Reply(context, new { SUCCESS = true, SERVERID = store.ServerId });
                    return;
                case "UPLOADFILE":
                    await Upload(store, context);
                    return;
            }
            context.Response.StatusCode = 404;
        }

        private static bool Is(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The service's own address with the path prefix in front of the endpoint name.</summary>
        private static string BaseUrl(HttpContext context, int prefixSegments)
        {
            var segments = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Take(prefixSegments);
            var path = string.Join("/", segments);
            return $"{context.Request.Scheme}://{context.Request.Host}" + (path.Length > 0 ? "/" + path : string.Empty);
        }

        private static async Task<JsonObject> ReadJson(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            try
            {
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
            }
            catch (JsonException)
            {
                return new JsonObject();
            }
        }

        private static string JsonText(JsonObject body, string key) => body?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

        public static async Task Reply(HttpContext context, object result, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(result, Store.JsonOptions));
        }

        private static async Task Upload(Store store, HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                await Reply(context, new { SUCCESS = false, ERRORMESSAGE = "No file" });
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var ticket = context.Request.Query["ticket"].FirstOrDefault() ?? form["Ticket"].FirstOrDefault();
            var user = store.UserOfTicket(ticket);
            if (user == null)
            {
                await Reply(context, new { SUCCESS = false, ERRORMESSAGE = "Session expired" }, 401);
                return;
            }
            var file = form.Files["file"] ?? form.Files.FirstOrDefault();
            if (file == null)
            {
                await Reply(context, new { SUCCESS = false, ERRORMESSAGE = "No file" });
                return;
            }
            using var stream = new MemoryStream();
            await file.CopyToAsync(stream);
            var tableName = form["tableName"].FirstOrDefault() ?? context.Request.Query["tableName"].FirstOrDefault();
            var keyValue = form["keyValue"].FirstOrDefault() ?? context.Request.Query["keyValue"].FirstOrDefault();
            object result;
            lock (store)
            {
                var id = store.AddFile(file.FileName, stream.ToArray(), file.ContentType);
                result = !string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(keyValue)
                    ? new { SUCCESS = true, FILEID = id, NDOR = store.Attach(tableName, keyValue, id, file.FileName, user) }
                    : (object)new { SUCCESS = true, FILEID = id };
            }
            await Reply(context, result);
        }

        private static async Task Files(Store store, HttpContext context, string name)
        {
            StoredFile file;
            lock (store)
            {
                store.Files.TryGetValue(name, out file);
            }
            if (file == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = file.ContentType;
            await context.Response.Body.WriteAsync(file.Data);
        }

        private static async Task Widget(Store store, HttpContext context, string code)
        {
            var title = System.Net.WebUtility.HtmlEncode(code);
            string body;
            if (Is(code, "LOGIN_REQUESTRECOVERPASSWORD"))
            {
                if (HttpMethods.IsPost(context.Request.Method) && context.Request.HasFormContentType)
                {
                    var login = (await context.Request.ReadFormAsync())["login"].FirstOrDefault();
                    lock (store)
                    {
                        store.RequestRecovery(login);
                    }
                    body = "<p>A link to restore your password was sent to your e-mail.</p>";
                }
                else
                {
                    var login = System.Net.WebUtility.HtmlEncode(context.Request.Query["login"].FirstOrDefault() ?? string.Empty);
                    body = "<form method=\"post\"><p>Password recovery</p><input name=\"login\" value=\"" + login + "\" placeholder=\"Login\"/>" +
                           "<button type=\"submit\">Send link</button></form>";
                }
            }
            else
            {
                body = "<h1>" + title + "</h1>";
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<!DOCTYPE html><html><head><title>" + title + "</title></head><body>" + body + "</body></html>");
        }
    }
}
