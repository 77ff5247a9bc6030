// Stand-in: the maker's web service — the ASP.NET SignalR 2 endpoint for hub "MessageHub" (long polling and server-sent events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public class SignalRConnection
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string AppId { get; set; }
        public string Ticket { get; set; }
        /// <summary>Hub messages not yet sent to the client, each with its cursor.</summary>
        public List<(long Cursor, string Json)> Queue { get; } = new List<(long, string)>();
        public long Cursor { get; set; }
        public TaskCompletionSource<bool> Signal { get; set; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    /// <summary>
    /// negotiate → connect (longPolling or serverSentEvents) → start → send "Subscribe"(appId, ticket); pushes go out
    /// as {"C": cursor, "M": [{"H":"MessageHub","M":"ReceiveMessage","A":[text]}]}.
    /// </summary>
    public class SignalRHub
    {
        private const int PollSeconds = 20;
        private const int KeepAliveSeconds = 10;

        private readonly Store _store;

        public Dictionary<string, SignalRConnection> Connections { get; } = new Dictionary<string, SignalRConnection>();

        public SignalRHub(Store store)
        {
            _store = store;
        }

        /// <summary>Queues ReceiveMessage(text) on every connection subscribed by the user.</summary>
        public void Send(string userId, string text)
        {
            var message = JsonSerializer.Serialize(new { H = "MessageHub", M = "ReceiveMessage", A = new[] { text } });
            lock (Connections)
            {
                foreach (var connection in Connections.Values.Where(c => c.UserId == userId))
                {
                    connection.Queue.Add((++connection.Cursor, message));
                    connection.Signal.TrySetResult(true);
                }
            }
        }

        /// <summary>Unbinds the connections of a ticket that signed out.</summary>
        public void Forget(string ticket)
        {
            lock (Connections)
            {
                foreach (var connection in Connections.Values.Where(c => c.Ticket == ticket))
                {
                    connection.UserId = null;
                }
            }
        }

        public async Task Handle(HttpContext context, string action, string basePath)
        {
            var query = context.Request.Query;
            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    var id = Guid.NewGuid().ToString();
                    lock (Connections)
                    {
                        Connections[id] = new SignalRConnection { Id = id };
                    }
                    // The connection token here is the bare connection id, and Connections is
                    // keyed by that id. A SignalR 2 server instead hands out a protected token
                    // that wraps the connection id and the user name, and it unprotects that token
                    // on each later request.
                    await ServerHost.Reply(context, new Dictionary<string, object>
                    {
                        ["Url"] = basePath,
                        ["ConnectionToken"] = id,
                        ["ConnectionId"] = id,
                        ["KeepAliveTimeout"] = 20.0,
                        ["DisconnectTimeout"] = 30.0,
                        ["ConnectionTimeout"] = 110.0,
                        ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = query["clientProtocol"].FirstOrDefault() ?? "1.5",
                        ["TransportConnectTimeout"] = 5.0,
                        ["LongPollDelay"] = 0.0
                    });
                    return;
                case "ping":
                    await ServerHost.Reply(context, new { Response = "pong" });
                    return;
            }
            var connection = Find(query["connectionToken"].FirstOrDefault());
            if (connection == null)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Unknown connection");
                return;
            }
            var serverSentEvents = string.Equals(query["transport"].FirstOrDefault(), "serverSentEvents", StringComparison.OrdinalIgnoreCase);
            switch (action.ToLowerInvariant())
            {
                case "connect":
                case "reconnect":
                    if (serverSentEvents)
                    {
                        await Stream(context, connection);
                    }
                    else if (action.Equals("connect", StringComparison.OrdinalIgnoreCase))
                    {
                        await ServerHost.Reply(context, new { C = Cursor(connection), S = 1, M = Array.Empty<object>() });
                    }
                    else
                    {
                        await Poll(context, connection);
                    }
                    return;
                case "poll":
                    await Poll(context, connection);
                    return;
                case "start":
                    await ServerHost.Reply(context, new { Response = "started" });
                    return;
                case "send":
                    await ServerHost.Reply(context, Invoke(connection, await FormData(context.Request)));
                    return;
                case "abort":
                    lock (Connections)
                    {
                        Connections.Remove(connection.Id);
                        connection.Signal.TrySetResult(true);
                    }
                    return;
            }
            context.Response.StatusCode = 404;
        }

        /// <summary>The "data" field of the posted form, read from the body whatever its declared content type.</summary>
        private static async Task<string> FormData(HttpRequest request)
        {
            using var reader = new System.IO.StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            var field = body.Split('&').FirstOrDefault(f => f.StartsWith("data=", StringComparison.Ordinal));
            return field == null ? null : Uri.UnescapeDataString(field.Substring(5).Replace('+', ' '));
        }

        private SignalRConnection Find(string token)
        {
            lock (Connections)
            {
                return token != null && Connections.TryGetValue(token, out var connection) ? connection : null;
            }
        }

        private string Cursor(SignalRConnection connection)
        {
            lock (Connections)
            {
                return connection.Cursor.ToString();
            }
        }

        /// <summary>Hub calls: only MessageHub.Subscribe(appId, ticket), which binds the connection to the ticket's user.</summary>
        private object Invoke(SignalRConnection connection, string data)
        {
            JsonObject call;
            try
            {
                call = JsonNode.Parse(data ?? string.Empty) as JsonObject;
            }
            catch (JsonException)
            {
                call = null;
            }
            var callId = Call.Text(call?["I"]) ?? "0";
            if (call == null || !Store.Same(Call.Text(call["H"]), "MessageHub") || !Store.Same(Call.Text(call["M"]), "Subscribe"))
            {
                return new { I = callId, E = "Unknown hub method" };
            }
            var args = call["A"] as JsonArray;
            var ticket = args?.Count > 1 ? Call.Text(args[1]) : null;
            User user;
            lock (_store)
            {
                user = _store.UserOfTicket(ticket);
            }
            if (user == null)
            {
                return new { I = callId, E = "Session expired" };
            }
            lock (Connections)
            {
                connection.UserId = user.Id;
                connection.Ticket = ticket;
                connection.AppId = args.Count > 0 ? Call.Text(args[0]) : null;
            }
            return new { I = callId };
        }

        /// <summary>Takes the queued messages and resets the wake-up signal.</summary>
        private List<string> Take(SignalRConnection connection)
        {
            lock (Connections)
            {
                var messages = connection.Queue.Select(m => m.Json).ToList();
                connection.Queue.Clear();
                connection.Signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                return messages;
            }
        }

        private static string Frame(string cursor, IEnumerable<string> messages) =>
            "{\"C\":\"" + cursor + "\",\"M\":[" + string.Join(",", messages) + "]}";

        private async Task Poll(HttpContext context, SignalRConnection connection)
        {
            var messages = Take(connection);
            if (messages.Count == 0)
            {
                Task signal;
                lock (Connections)
                {
                    signal = connection.Signal.Task;
                }
                using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _store.Stopping);
                // A poll with nothing queued ends after PollSeconds (20). A SignalR 2 server holds
                // a long poll for its ConnectionTimeout, which is the 110 seconds the negotiate
                // reply states.
                await Task.WhenAny(signal, Task.Delay(TimeSpan.FromSeconds(PollSeconds), stop.Token));
                messages = Take(connection);
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(Frame(Cursor(connection), messages));
        }

        private async Task Stream(HttpContext context, SignalRConnection connection)
        {
            context.Response.ContentType = "text/event-stream";
            context.Response.Headers.CacheControl = "no-cache";
            await context.Response.WriteAsync("data: initialized\n\ndata: {\"C\":\"" + Cursor(connection) + "\",\"S\":1,\"M\":[]}\n\n");
            await context.Response.Body.FlushAsync();
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _store.Stopping);
            while (!stop.IsCancellationRequested && Find(connection.Id) != null)
            {
                var messages = Take(connection);
                if (messages.Count == 0)
                {
                    Task signal;
                    lock (Connections)
                    {
                        signal = connection.Signal.Task;
                    }
                    await Task.WhenAny(signal, Task.Delay(TimeSpan.FromSeconds(KeepAliveSeconds), stop.Token));
                    messages = Take(connection);
                }
                try
                {
                    await context.Response.WriteAsync("data: " + (messages.Count == 0 ? "{}" : Frame(Cursor(connection), messages)) + "\n\n", stop.Token);
                    await context.Response.Body.FlushAsync(stop.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}
