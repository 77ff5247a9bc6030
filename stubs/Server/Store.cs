// Stand-in: the maker's web service — the in-memory store, its seed and the method dispatch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Everything the service knows, loaded from one seed file. Methods run one at a time under a lock on the store.
    /// The seed's keys are the property names below (any case); times in the seed are "Ago" minutes before start.
    /// </summary>
    public partial class Store
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new LocalDateConverter() }
        };

        private static readonly JsonSerializerOptions SeedOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private readonly Dictionary<string, (bool NeedsSession, Func<Call, object> Run)> _methods =
            new Dictionary<string, (bool, Func<Call, object>)>(StringComparer.OrdinalIgnoreCase);

        private int _lastId = 1000;

        public string ServerId { get; set; } = "STANDIN";

        public SignalRHub SignalR { get; }

        /// <summary>Each push sent, as the JSON string given to ReceiveMessage.</summary>
        public List<string> Pushed { get; } = new List<string>();

        public CancellationToken Stopping { get; set; }

        public Store()
        {
            SignalR = new SignalRHub(this);
            RegisterAuth();
            RegisterEvents();
            RegisterMessenger();
            RegisterWms();
        }

        public static Store Load(string path)
        {
            var seed = JsonNode.Parse(File.ReadAllText(path), new JsonNodeOptions { PropertyNameCaseInsensitive = true },
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
            var store = new Store();
            store.ServerId = (string)seed["ServerId"] ?? store.ServerId;
            store.LoadAuth(seed);
            store.LoadEvents(seed);
            store.LoadMessenger(seed);
            store.LoadWms(seed);
            return store;
        }

        private static List<T> Seed<T>(JsonObject seed, string key) =>
            seed[key]?.Deserialize<List<T>>(SeedOptions) ?? new List<T>();

        private static T SeedValue<T>(JsonObject seed, string key, T fallback) =>
            seed[key] == null ? fallback : seed[key].Deserialize<T>(SeedOptions);

        public static DateTime MinutesAgo(double minutes) => Trim(DateTime.Now.AddMinutes(-minutes));

        /// <summary>Times are kept to the millisecond, the precision they go out with.</summary>
        public static DateTime Trim(DateTime time) => new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Unspecified);

        public string NewId(string prefix = "") => prefix + (++_lastId).ToString(CultureInfo.InvariantCulture);

        private void Add(string method, bool needsSession, Func<Call, object> run) => _methods[method] = (needsSession, run);

        public (int Status, object Result) Execute(string method, string ticket, JsonObject parameters, string baseUrl)
        {
            lock (this)
            {
                if (method == null || !_methods.TryGetValue(method, out var entry))
                {
                    return (200, Fail("Unknown method: " + method));
                }
                var user = UserOfTicket(ticket);
                if (entry.NeedsSession && user == null)
                {
                    return (401, Fail("Session expired"));
                }
                return (200, entry.Run(new Call { Params = parameters, User = user, BaseUrl = baseUrl }));
            }
        }

        public static Dictionary<string, object> Fail(string message) =>
            new Dictionary<string, object> { ["SUCCESS"] = false, ["ERRORMESSAGE"] = message };

        public static Dictionary<string, object> Ok() => new Dictionary<string, object> { ["SUCCESS"] = true, ["ERRORMESSAGE"] = null };

        /// <summary>A RequestResult with the given keys added.</summary>
        public static Dictionary<string, object> Ok(params (string Key, object Value)[] values)
        {
            var result = Ok();
            foreach (var (key, value) in values)
            {
                result[key] = value;
            }
            return result;
        }

        /// <summary>Sends ReceiveMessage to each live connection of the users, as {Message, Payload{Action, Id, Payload}}.</summary>
        public void Push(IEnumerable<string> userIds, string action, string message, Dictionary<string, object> payload)
        {
            var text = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["Message"] = message,
                ["Payload"] = new Dictionary<string, object> { ["Action"] = action, ["Id"] = ++_lastId, ["Message"] = message, ["Payload"] = payload }
            }, JsonOptions);
            Pushed.Add(text);
            foreach (var userId in userIds.Where(id => id != null).Distinct())
            {
                SignalR.Send(userId, text);
            }
        }

        public static bool Has(string text, string part) =>
            !string.IsNullOrEmpty(text) && text.IndexOf(part ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>One method call: its parameters (keys in any case) and the signed-in user, if any.</summary>
    public class Call
    {
        public JsonObject Params { get; set; }
        public User User { get; set; }
        public string BaseUrl { get; set; }

        public string S(string key) => Text(Params[key]);

        public int I(string key) => int.TryParse(S(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public bool B(string key) => bool.TryParse(S(key), out var value) && value;

        public DateTime T(string key) => Date(S(key));

        public JsonObject O(string key) => Params[key] as JsonObject;

        public JsonArray A(string key) => Params[key] as JsonArray;

        public static string Text(JsonNode node)
        {
            if (node is JsonValue value)
            {
                return value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
            }
            return node?.ToJsonString();
        }

        /// <summary>Reads ISO text (local, or with a zone that is turned local) and "/Date(ms)/"; anything else is MinValue.</summary>
        public static DateTime Date(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            if (text.StartsWith("/Date(", StringComparison.Ordinal))
            {
                var digits = new string(text.Substring(6).TakeWhile(c => char.IsDigit(c) || c == '-').ToArray());
                return long.TryParse(digits, out var ms) ? Store.Trim(DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime) : DateTime.MinValue;
            }
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
            {
                return DateTime.MinValue;
            }
            return Store.Trim(date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date);
        }
    }

    /// <summary>Writes times as local ISO text without a zone, to the millisecond.</summary>
    public class LocalDateConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => Call.Date(reader.GetString());

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
    }
}
