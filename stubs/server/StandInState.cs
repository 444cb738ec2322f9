// The stand-in server's state: the data file's contents, kept in memory and changed by the
// requests, and what the server issues at run time (access tokens, ids, attachments, sessions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace StandIn
{
    public sealed class StandInState
    {
        /// <summary>
        /// An access token and the account it was issued to.
        /// </summary>
        public sealed class Grant
        {
            public JsonObject Account { get; set; }
            public DateTime Expires { get; set; }
        }

        /// <summary>
        /// An attachment sent with a message, and the numbers whose messages hold it.
        /// </summary>
        public sealed class Attachment
        {
            public byte[] Data { get; set; }
            public string MimeType { get; set; }
            public HashSet<string> Numbers { get; set; }
        }

        /// <summary>
        /// A one-time code of Google's sign-in, with what it was issued for.
        /// </summary>
        public sealed class AuthorizationCode
        {
            public string ClientId { get; set; }
            public string RedirectUri { get; set; }
            public string CodeChallenge { get; set; }
        }

        private long _lastId = 1000000;

        private StandInState(JsonObject data)
        {
            Data = data;
            _lastId = Math.Max(_lastId, HighestId(data));
        }

        /// <summary>
        /// The highest whole number named "id" or "...Id" in a node and the nodes it holds.
        /// </summary>
        private static long HighestId(JsonNode node)
        {
            if (node is JsonArray array)
                return array.Select(HighestId).DefaultIfEmpty().Max();
            if (node is JsonObject obj)
                return obj.Select(p => (p.Key == "id" || p.Key.EndsWith("Id")) && p.Value is JsonValue v && v.TryGetValue(out long n) ? n : HighestId(p.Value)).DefaultIfEmpty().Max();
            return 0;
        }

        /// <summary>
        /// Every request takes this lock, so handlers see and change the state one at a time.
        /// </summary>
        public object Sync { get; } = new object();

        public JsonObject Data { get; }

        public Dictionary<string, Grant> AccessTokens { get; } = new Dictionary<string, Grant>();

        public Dictionary<long, Attachment> Attachments { get; } = new Dictionary<long, Attachment>();

        /// <summary>
        /// Call-back sessions by id, with the account that started each.
        /// </summary>
        public Dictionary<string, JsonObject> CallBacks { get; } = new Dictionary<string, JsonObject>();

        public Dictionary<string, AuthorizationCode> GoogleCodes { get; } = new Dictionary<string, AuthorizationCode>();

        /// <summary>
        /// Google access tokens with their expiry, and the refresh tokens they come from.
        /// </summary>
        public Dictionary<string, DateTime> GoogleAccessTokens { get; } = new Dictionary<string, DateTime>();

        public HashSet<string> GoogleRefreshTokens { get; } = new HashSet<string>();

        /// <summary>
        /// The People API's change counter, and when each person was last added or removed;
        /// a sync token is the counter's value at the time of a listing.
        /// </summary>
        public long PeopleVersion { get; set; }

        public Dictionary<string, long> PeopleAdded { get; } = new Dictionary<string, long>();

        public Dictionary<string, long> PeopleRemoved { get; } = new Dictionary<string, long>();

        public JsonObject Google
        {
            get { return (JsonObject)Data["google"]; }
        }

        /// <summary>
        /// Removes a person from the Google user's connections, as the user would elsewhere.
        /// </summary>
        public void RemovePerson(string resourceName)
        {
            lock (Sync)
            {
                var people = Json.List(Google, "people");
                people.Remove(people.First(p => Json.Str(p, "resourceName") == resourceName));
                PeopleRemoved[resourceName] = ++PeopleVersion;
            }
        }

        public static StandInState Load(string path)
        {
            return new StandInState((JsonObject)JsonNode.Parse(File.ReadAllText(path)));
        }

        /// <summary>
        /// A new id, above every id of the data file and never below 1000001.
        /// </summary>
        public long NextId()
        {
            return ++_lastId;
        }

        /// <summary>
        /// A new random token.
        /// </summary>
        public static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        public JsonArray List(string name)
        {
            return Data[name] as JsonArray ?? new JsonArray();
        }

        public IEnumerable<JsonObject> Accounts
        {
            get { return List("accounts").OfType<JsonObject>(); }
        }

        public JsonObject AccountByNumber(string number)
        {
            return Accounts.FirstOrDefault(a => Json.Str(a, "telephoneNumber") == number);
        }

        /// <summary>
        /// The account an unexpired access token was issued to, else null.
        /// </summary>
        public JsonObject AccountOfToken(string token)
        {
            Grant grant;
            if (token == null || !AccessTokens.TryGetValue(token, out grant) || grant.Expires < DateTime.UtcNow)
                return null;
            return grant.Account;
        }
    }

    /// <summary>
    /// Reading and writing the state's JSON.
    /// </summary>
    public static class Json
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string Str(JsonNode node, string name)
        {
            var value = node?[name] as JsonValue;
            return value != null && value.TryGetValue(out string s) ? s : value?.ToString();
        }

        public static long? Long(JsonNode node, string name)
        {
            return (long?)Double(node, name);
        }

        /// <summary>
        /// A number, read from its JSON text whether it came from the data file or was set here.
        /// </summary>
        public static double? Double(JsonNode node, string name)
        {
            var value = node?[name] as JsonValue;
            return value == null ? null : double.Parse(value.ToJsonString().Trim('"'), CultureInfo.InvariantCulture);
        }

        public static bool Bool(JsonNode node, string name)
        {
            var value = node?[name] as JsonValue;
            return value != null && value.GetValue<bool>();
        }

        /// <summary>
        /// The named list of an object, made empty when it has none.
        /// </summary>
        public static JsonArray List(JsonObject node, string name)
        {
            var list = node[name] as JsonArray;
            if (list == null)
            {
                list = new JsonArray();
                node[name] = list;
            }
            return list;
        }

        /// <summary>
        /// The items of the named list, none when it is missing.
        /// </summary>
        public static IEnumerable<JsonNode> Items(JsonNode node, string name)
        {
            return node?[name] as JsonArray ?? Enumerable.Empty<JsonNode>();
        }

        public static IEnumerable<string> Strings(JsonNode node, string name)
        {
            return Items(node, name).Select(n => n?.ToString());
        }

        public static JsonArray Copy(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.Select(i => i?.DeepClone()).ToArray());
        }

        /// <summary>
        /// Milliseconds since 1970 UTC, as the Lax service sends dates.
        /// </summary>
        public static long Now()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }
    }
}
