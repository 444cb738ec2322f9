// Stand-in for the Lax web service. Every method is a POST of a JSON request to /<method name>,
// answered with a JSON reply whose "code" is a LaxResponseCode, in the wire shape of the client's
// request and response classes (dates in milliseconds since 1970 UTC, durations in seconds).
// Every answer is read from, or written to, the server's state. Pages are numbered from 1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Pritenex;

namespace StandIn
{
    public static class LaxService
    {
        private const string PaidStatus = "PAID";
        private const string BlockedType = "Blocked";
        private const string StrangerType = "Not in Contacts";
        private const string AssociateType = "Contacts";
        private const int MaxMessages = 500;
        private const int MaxActivityDays = 31;

        private static readonly Regex PhoneNumber = new Regex(@"^\+?[0-9]{7,15}$");

        private sealed class LaxError : Exception
        {
            public LaxError(LaxResponseCode code, string message) : base(message)
            {
                Code = code;
            }

            public LaxResponseCode Code { get; }
        }

        /// <summary>
        /// One request: its JSON, the account of its access token and the HTTP request.
        /// </summary>
        private sealed class Call
        {
            public StandInState State;
            public JsonObject Request;
            public JsonObject Account;
            public HttpRequest Http;

            public string Str(string name) => Json.Str(Request, name);
            public long? Long(string name) => Json.Long(Request, name);
            public bool Bool(string name) => Json.Bool(Request, name);
            public IEnumerable<long> Ids(string name) => Json.Strings(Request, name).Select(long.Parse);
            public JsonArray List(string name) => Json.List(Account, name);
            public string Number => Json.Str(Account, "telephoneNumber");
            public string BaseUri => Http.Scheme + "://" + Http.Host;
        }

        private delegate JsonObject Handler(Call call);

        /// <summary>
        /// Methods that the api key alone opens; every other method needs an access token.
        /// </summary>
        private static readonly Dictionary<string, Handler> Anonymous = new Dictionary<string, Handler>
        {
            ["checkVersion"] = CheckVersion,
            ["getProducts"] = c => Ok(("products", Json.Copy(c.State.List("products")))),
            ["getBillingServiceStatus"] = c => Ok(("message", Json.Str(c.State.Data, "billingServiceStatus"))),
            ["createConference"] = CreateConference,
            ["loginUser"] = LoginUser,
        };

        private static readonly Dictionary<string, Handler> Authenticated = new Dictionary<string, Handler>
        {
            ["setUserPassword"] = SetUserPassword,
            ["setPsnToken"] = SetPsnToken,
            ["getUserInfo"] = GetUserInfo,
            ["getUserProfile"] = c => Ok(("profile", c.Account["profile"]?.DeepClone())),
            ["setUserInfo"] = SetUserInfo,
            ["getDoNotDisturb"] = c => Ok(("enabled", Json.Bool(c.Account, "doNotDisturb"))),
            ["setDoNotDisturb"] = SetDoNotDisturb,
            ["setForwardingNumber"] = SetForwardingNumber,
            ["getSoftphoneConnectionSettings"] = GetSoftphoneConnectionSettings,
            ["getE911Status"] = GetE911Status,
            ["getCallRecords"] = GetCallRecords,
            ["deleteCallRecords"] = c => Delete(c, "callRecords", "records", "id", LaxResponseCode.InvalidValueForPost),
            ["getAllActivity"] = GetAllActivity,
            ["addCallDevice"] = AddCallDevice,
            ["getVoicemailRecords"] = GetVoicemailRecords,
            ["deleteVoicemails"] = c => Delete(c, "voicemails", "voicemailIds", "id", LaxResponseCode.InvalidValueForPost),
            ["setVoicemailOld"] = SetVoicemailOld,
            ["getGreetings"] = c => Ok(("greetings", Json.Copy(c.List("greetings")))),
            ["setGreetings"] = SetGreetings,
            ["filterLine2Contacts"] = FilterLine2Contacts,
            ["getContacts"] = GetContacts,
            ["uploadContacts"] = UploadContacts,
            ["setContacts"] = SetContacts,
            ["deleteContacts"] = c => Delete(c, "contacts", "contactIds", "contactId", LaxResponseCode.InvalidContactId),
            ["blockNumber"] = BlockNumber,
            ["exchangeGoogleCodeForToken"] = ExchangeGoogleCodeForToken,
            ["refreshGoogleToken"] = RefreshGoogleToken,
            ["getGoogleRefreshToken"] = GetGoogleRefreshToken,
            ["setGoogleRefreshToken"] = SetGoogleRefreshToken,
            ["getBillingHistory"] = GetBillingHistory,
            ["getMessages"] = GetMessages,
            ["getMessages2"] = GetMessages2,
            ["getMessageThread"] = GetMessageThread,
            ["sendMessage"] = SendMessage,
            ["deleteMessages"] = c => Delete(c, "messages", "messageIds", "id", LaxResponseCode.InvalidValueForPost, true),
            ["setMessagesOld"] = SetMessagesOld,
            ["getDialThroughNumber"] = GetDialThroughNumber,
            ["getCallBack"] = GetCallBack,
            ["cancelCallBack"] = CancelCallBack,
            ["getConferenceState"] = GetConferenceState,
            ["dropFromConference"] = DropFromConference,
        };

        public static void Map(WebApplication app, StandInState state)
        {
            app.MapPost("/{method}", async (HttpContext context, string method) =>
            {
                Handler handler;
                bool anonymous = Anonymous.TryGetValue(method, out handler);
                if (!anonymous && !Authenticated.TryGetValue(method, out handler))
                    return Results.NotFound();
                JsonObject request;
                try
                {
                    request = await JsonNode.ParseAsync(context.Request.Body) as JsonObject;
                }
                catch (JsonException)
                {
                    request = null;
                }
                if (request == null)
                    return Results.BadRequest();
                var call = new Call { State = state, Request = request, Http = context.Request };
                JsonObject reply;
                lock (state.Sync)
                    reply = Run(call, handler, anonymous);
                return Results.Content(reply.ToJsonString(), "application/json; charset=utf-8");
            });
            app.MapGet("/media/{id}", (long id, string t, string a) =>
            {
                lock (state.Sync)
                {
                    StandInState.Attachment attachment;
                    if (!state.Attachments.TryGetValue(id, out attachment))
                        return Results.NotFound();
                    var account = state.AccountOfToken(t);
                    if (account == null)
                        return Results.Unauthorized();
                    if (Json.Str(account, "telephoneNumber") != a || !attachment.Numbers.Contains(a))
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    return Results.Bytes(attachment.Data, attachment.MimeType);
                }
            });
        }

        private static JsonObject Run(Call call, Handler handler, bool anonymous)
        {
            try
            {
                if (call.Str("apiKey") != Json.Str(call.State.Data, "apiKey"))
                    throw new LaxError(LaxResponseCode.InvalidApiToken, "The api key is not valid.");
                if (!anonymous)
                {
                    string token = call.Str("accessToken");
                    if (string.IsNullOrEmpty(token))
                        throw new LaxError(LaxResponseCode.MissingAccessToken, "The access token is missing.");
                    call.Account = call.State.AccountOfToken(token);
                    if (call.Account == null)
                        throw new LaxError(LaxResponseCode.InvalidAccessToken, "The access token is not valid.");
                }
                return handler(call);
            }
            catch (LaxError e)
            {
                return new JsonObject { ["code"] = (int)e.Code, ["errorMessage"] = e.Message };
            }
        }

        #region Helpers

        private static JsonObject Ok(params (string Name, JsonNode Value)[] members)
        {
            var reply = new JsonObject { ["code"] = (int)LaxResponseCode.Success };
            foreach (var member in members)
                reply[member.Name] = member.Value;
            return reply;
        }

        private static bool IsPhoneNumber(string number)
        {
            return number != null && PhoneNumber.IsMatch(number);
        }

        private static void CheckNumber(string number, LaxResponseCode code = LaxResponseCode.InvalidPhoneNumber)
        {
            if (!IsPhoneNumber(number))
                throw new LaxError(code, "Not a phone number: " + number);
        }

        /// <summary>
        /// A line number sent with a request must be the session's own.
        /// </summary>
        private static void CheckLine(Call call, string number)
        {
            if (!string.IsNullOrEmpty(number) && number != call.Number)
                throw new LaxError(LaxResponseCode.InvalidLineNumber, "Not a line of this account: " + number);
        }

        private static void CheckPassword(Call call)
        {
            if (call.Str("password") != Json.Str(call.Account, "password"))
                throw new LaxError(LaxResponseCode.InvalidPassword, "The password is wrong.");
        }

        private static bool InRange(JsonNode item, string name, long? since, long? to)
        {
            long date = Json.Long(item, name) ?? 0;
            return (since == null || date >= since) && (to == null || date <= to);
        }

        private static JsonObject Find(JsonArray list, string idName, long id, LaxResponseCode unknown)
        {
            return list.OfType<JsonObject>().FirstOrDefault(i => Json.Long(i, idName) == id)
                ?? throw new LaxError(unknown, "Unknown id: " + id);
        }

        /// <summary>
        /// Removes the items with the ids given, or none when one id is unknown.
        /// </summary>
        private static JsonObject Delete(Call call, string listName, string idsName, string idName, LaxResponseCode unknown, bool byLine = false)
        {
            if (byLine)
                CheckLine(call, call.Str("phoneNumber"));
            var list = call.List(listName);
            foreach (var item in call.Ids(idsName).Select(id => Find(list, idName, id, unknown)).ToList())
                list.Remove(item);
            return Ok();
        }

        /// <summary>
        /// The matching records, newest first, with their count before paging.
        /// </summary>
        private static JsonObject Records(string listName, IEnumerable<JsonNode> matches, int? page, int? pageSize)
        {
            var all = matches.OrderByDescending(r => Json.Long(r, "date")).ToList();
            IEnumerable<JsonNode> shown = all;
            if (pageSize > 0)
                shown = all.Skip((Math.Max(page ?? 1, 1) - 1) * pageSize.Value).Take(pageSize.Value);
            return Ok(("totalRowCount", all.Count), (listName, Json.Copy(shown)));
        }

        private static int? Int(Call call, string name)
        {
            return (int?)call.Long(name);
        }

        #endregion

        #region Anonymous

        private static JsonObject CheckVersion(Call call)
        {
            var family = call.State.List("appFamilies").FirstOrDefault(f => Json.Str(f, "appFamily") == call.Str("appFamily"))
                ?? throw new LaxError(LaxResponseCode.AppNotFound, "Unknown application: " + call.Str("appFamily"));
            Version current;
            if (!Version.TryParse(call.Str("currentVersion"), out current))
                throw new LaxError(LaxResponseCode.InvalidVersion, "Not a version: " + call.Str("currentVersion"));
            var reply = Ok(("message", Json.Str(family, "message")), ("updateUrl", Json.Str(family, "updateUrl")));
            if (current < Version.Parse(Json.Str(family, "minimumVersion")))
                reply["code"] = (int)LaxResponseCode.MandatoryUpdate;
            else if (current < Version.Parse(Json.Str(family, "latestVersion")))
                reply["code"] = (int)LaxResponseCode.OptionalUpdate;
            return reply;
        }

        private static JsonObject CreateConference(Call call)
        {
            var conferences = Json.List(call.State.Data, "conferences");
            long number = conferences.Select(c => long.Parse(Json.Str(c, "number")))
                .Append(long.Parse(Json.Str(call.State.Data, "conferenceNumberBase"))).Max() + 1;
            string key = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            conferences.Add(new JsonObject { ["number"] = number.ToString(), ["conferenceKey"] = key, ["participants"] = new JsonArray() });
            return Ok(("number", number.ToString()), ("conferenceKey", key));
        }

        private static JsonObject LoginUser(Call call)
        {
            string email = call.Str("email");
            JsonObject account;
            if (!string.IsNullOrEmpty(email))
                account = call.State.Accounts.FirstOrDefault(a => string.Equals(Json.Str(a["profile"], "email"), email, StringComparison.OrdinalIgnoreCase))
                    ?? throw new LaxError(LaxResponseCode.InvalidEmail, "Unknown user: " + email);
            else
                account = call.State.AccountByNumber(call.Str("telephoneNumber"))
                    ?? throw new LaxError(LaxResponseCode.InvalidPhoneNumber, "Unknown user: " + call.Str("telephoneNumber"));
            call.Account = account;
            CheckPassword(call);
            string token = StandInState.NewToken();
            var expires = DateTime.UtcNow.AddMinutes(Json.Long(call.State.Data, "tokenLifetimeMinutes") ?? 60);
            call.State.AccessTokens[token] = new StandInState.Grant { Account = account, Expires = expires };
            return Ok(("accessToken", token), ("telephoneNumber", call.Number),
                ("serviceProvider", call.Str("serviceProvider")), ("tokenExpires", expires.ToString("o")));
        }

        #endregion

        #region Account

        private static JsonObject SetUserPassword(Call call)
        {
            CheckLine(call, call.Str("lineTelephoneNumber"));
            CheckPassword(call);
            if (string.IsNullOrEmpty(call.Str("newPassword")))
                throw new LaxError(LaxResponseCode.InvalidPasswordValue, "The new password is empty.");
            call.Account["password"] = call.Str("newPassword");
            return Ok();
        }

        private static JsonObject SetPsnToken(Call call)
        {
            call.Account["psnPlatform"] = call.Str("platform");
            return Ok();
        }

        private static JsonObject GetUserInfo(Call call)
        {
            return Ok(("profile", call.Account["profile"]?.DeepClone()),
                ("planInformation", call.Account["planInformation"]?.DeepClone()),
                ("billingInformation", call.Account["billingInformation"]?.DeepClone()),
                ("portInformation", Json.Copy(call.List("portInformation"))),
                ("cardInfo", call.Account["cardInfo"]?.DeepClone()));
        }

        /// <summary>
        /// Changes the profile fields that the request gives; the number and the email's
        /// verification are not the user's to change.
        /// </summary>
        private static JsonObject SetUserInfo(Call call)
        {
            CheckPassword(call);
            var profile = (JsonObject)call.Account["profile"];
            var changes = call.Request["profile"] as JsonObject;
            foreach (var name in new[] { "firstName", "lastName", "email", "mobilePhone", "city", "state", "country", "company" })
            {
                string value = Json.Str(changes, name);
                if (value != null)
                    profile[name] = value;
            }
            return Ok();
        }

        private static JsonObject SetDoNotDisturb(Call call)
        {
            call.Account["doNotDisturb"] = call.Bool("enabled");
            return Ok();
        }

        private static JsonObject SetForwardingNumber(Call call)
        {
            CheckNumber(call.Str("forwardingNumber"), LaxResponseCode.InvalidForwardingNumber);
            call.Account["forwardingNumber"] = call.Str("forwardingNumber");
            return Ok();
        }

        private static JsonObject GetSoftphoneConnectionSettings(Call call)
        {
            var settings = (JsonObject)call.Account["softphoneConnectionSettings"].DeepClone();
            settings["code"] = (int)LaxResponseCode.Success;
            return settings;
        }

        private static JsonObject GetE911Status(Call call)
        {
            var record = call.List("e911").FirstOrDefault(r => Json.Str(r, "telephoneNumber") == call.Str("telephoneNumber"))
                ?? throw new LaxError(LaxResponseCode.InvalidPhoneNumber, "No E911 record for " + call.Str("telephoneNumber"));
            var reply = (JsonObject)record.DeepClone();
            reply["code"] = (int)LaxResponseCode.Success;
            return reply;
        }

        #endregion

        #region Calls and voicemail

        private static JsonObject GetCallRecords(Call call)
        {
            string number = call.Str("number"), type = call.Str("type");
            var matches = call.List("callRecords").Where(r =>
                (string.IsNullOrEmpty(number) || Json.Str(r, "from") == number || Json.Str(r, "to") == number)
                && (string.IsNullOrEmpty(type) || string.Equals(Json.Str(r, "type"), type, StringComparison.OrdinalIgnoreCase))
                && InRange(r, "date", call.Long("sinceDate"), call.Long("toDate")));
            return Records("records", matches, Int(call, "page"), Int(call, "pageSize"));
        }

        /// <summary>
        /// Without dates, the last 24 hours; the range may not pass 31 days.
        /// </summary>
        private static JsonObject GetAllActivity(Call call)
        {
            long to = call.Long("toDate") ?? Json.Now();
            long since = call.Long("sinceDate") ?? to - (long)TimeSpan.FromDays(1).TotalMilliseconds;
            if (since > to || to - since > (long)TimeSpan.FromDays(MaxActivityDays).TotalMilliseconds)
                throw new LaxError(LaxResponseCode.InvalidValueForPost, "The date range cannot be greater than 31 days.");
            var messages = call.List("messages").Where(m => InRange(m, "date", since, to)).ToList();
            var voicemails = call.List("voicemails").Where(v => InRange(v, "date", since, to)).ToList();
            var calls = call.List("callRecords").Where(r => InRange(r, "date", since, to)).ToList();
            return Ok(("messages", Json.Copy(messages)), ("voicemails", Json.Copy(voicemails)), ("calls", Json.Copy(calls)),
                ("totalActivityCount", messages.Count + voicemails.Count + calls.Count),
                ("totalSMSCount", messages.Count), ("totalVMCount", voicemails.Count), ("totalCallsCount", calls.Count));
        }

        private static JsonObject AddCallDevice(Call call)
        {
            if (string.IsNullOrEmpty(call.Str("callID")))
                throw new LaxError(LaxResponseCode.MissingPostArgument, "The call id is missing.");
            var report = (JsonObject)call.Request.DeepClone();
            foreach (var name in new[] { "apiKey", "apiVersion", "appVersion", "accessToken" })
                report.Remove(name);
            call.List("callDeviceReports").Add(report);
            return Ok();
        }

        private static JsonObject GetVoicemailRecords(Call call)
        {
            bool newOnly = call.Bool("newOnly");
            var matches = call.List("voicemails").Where(v => (!newOnly || Json.Bool(v, "isNew")) && InRange(v, "date", call.Long("sinceDate"), null));
            return Records("records", matches, Int(call, "page"), Int(call, "pageSize"));
        }

        private static JsonObject SetVoicemailOld(Call call)
        {
            Find(call.List("voicemails"), "id", call.Long("voicemailId") ?? 0, LaxResponseCode.InvalidValueForPost)["isNew"] = false;
            return Ok();
        }

        /// <summary>
        /// Each greeting given replaces the account's greeting of its type and gets a new id and
        /// an upload address.
        /// </summary>
        private static JsonObject SetGreetings(Call call)
        {
            var types = Json.Strings(call.State.Data, "greetingTypes").ToList();
            var entries = Json.Items(call.Request, "greetings").OfType<JsonObject>().ToList();
            if (entries.Count == 0)
                throw new LaxError(LaxResponseCode.InvalidGreetingRequest, "No greetings given.");
            var bad = entries.FirstOrDefault(e => !types.Contains(Json.Str(e, "type")));
            if (bad != null)
                throw new LaxError(LaxResponseCode.InvalidGreetingType, "Unknown greeting type: " + Json.Str(bad, "type"));
            var greetings = call.List("greetings");
            var status = new JsonArray();
            foreach (var entry in entries)
            {
                string type = Json.Str(entry, "type");
                foreach (var old in greetings.Where(g => Json.Str(g, "type") == type).ToList())
                    greetings.Remove(old);
                string id = call.State.NextId().ToString();
                greetings.Add(new JsonObject
                {
                    ["type"] = type,
                    ["isDefault"] = Json.Bool(entry, "isDefault"),
                    ["date"] = DateTime.UtcNow.ToString("o"),
                    ["url"] = call.BaseUri + "/greetings/" + id,
                    ["greeting"] = Json.Str(entry, "greeting"),
                    ["id"] = id,
                });
                status.Add(new JsonObject { ["type"] = type, ["status"] = 0 });
            }
            return Ok(("uploadStatus", status), ("greetings", Json.Copy(greetings)));
        }

        #endregion

        #region Contacts

        private static JsonObject FilterLine2Contacts(Call call)
        {
            var lax = Json.Strings(call.State.Data, "laxNumbers").ToHashSet();
            return Ok(("line2Numbers", new JsonArray(Json.Strings(call.Request, "numbers").Where(lax.Contains).Select(n => (JsonNode)n).ToArray())));
        }

        /// <summary>
        /// Filters by contact type, and by a search on first name, last name or number, exact or
        /// partial (contained), without regard to case.
        /// </summary>
        private static JsonObject GetContacts(Call call)
        {
            string type = call.Str("type"), search = call.Str("search");
            bool partial = call.Str("searchMode") == "partial";
            Func<string, bool> matches = value => value != null && (partial
                ? value.Contains(search, StringComparison.OrdinalIgnoreCase)
                : string.Equals(value, search, StringComparison.OrdinalIgnoreCase));
            var contacts = call.List("contacts").Where(c =>
                (type == null || Json.Str(c, "contactType") == type)
                && (string.IsNullOrEmpty(search) || matches(Json.Str(c, "firstName")) || matches(Json.Str(c, "lastName"))
                    || Json.Items(c, "numbers").Any(n => matches(Json.Str(n, "number")))));
            return Ok(("contacts", Json.Copy(contacts)));
        }

        /// <summary>
        /// The contacts of the request, each checked and given an id when it has none.
        /// </summary>
        private static List<JsonObject> NewContacts(Call call, bool keepIds)
        {
            var contacts = Json.Items(call.Request, "contacts").OfType<JsonObject>()
                .Select(c => (JsonObject)c.DeepClone()).ToList();
            foreach (var contact in contacts)
            {
                foreach (var number in Json.Items(contact, "numbers"))
                    CheckNumber(Json.Str(number, "number"));
                if (!keepIds || Json.Long(contact, "contactId") == null)
                    contact["contactId"] = call.State.NextId();
                contact["contactType"] ??= AssociateType;
            }
            return contacts;
        }

        private static JsonObject UploadContacts(Call call)
        {
            var list = call.List("contacts");
            foreach (var contact in NewContacts(call, false))
                list.Add(contact);
            return Ok();
        }

        private static JsonObject SetContacts(Call call)
        {
            var contacts = NewContacts(call, true);
            call.Account["contacts"] = new JsonArray(contacts.ToArray());
            return Ok(("contacts", Json.Copy(contacts)));
        }

        /// <summary>
        /// Blocking makes the contacts with the number Blocked, or adds a Blocked contact for it;
        /// unblocking makes its Blocked contacts strangers again.
        /// </summary>
        private static JsonObject BlockNumber(Call call)
        {
            string number = call.Str("number");
            CheckNumber(number);
            bool block = call.Bool("isBlocked");
            var list = call.List("contacts");
            var holders = list.Where(c => Json.Items(c, "numbers").Any(n => Json.Str(n, "number") == number)).ToList();
            if (block && holders.Count == 0)
            {
                list.Add(new JsonObject
                {
                    ["contactId"] = call.State.NextId(),
                    ["contactType"] = BlockedType,
                    ["numbers"] = new JsonArray(new JsonObject { ["label"] = "Other", ["number"] = number }),
                });
            }
            foreach (var contact in holders)
            {
                if (block)
                    contact["contactType"] = BlockedType;
                else if (Json.Str(contact, "contactType") == BlockedType)
                    contact["contactType"] = StrangerType;
            }
            return Ok();
        }

        #endregion

        #region Google tokens

        /// <summary>
        /// Exchanges a code of Google's sign-in stand-in (GoogleSignIn.cs) for tokens.
        /// </summary>
        private static JsonObject ExchangeGoogleCodeForToken(Call call)
        {
            var tokens = GoogleSignIn.Exchange(call.State, call.Str("authorizationCode"), call.Str("codeVerifier"), call.Str("redirectUri"))
                ?? throw new LaxError(LaxResponseCode.InvalidValueForPost, "Unknown authorization code.");
            tokens["code"] = (int)LaxResponseCode.Success;
            return tokens;
        }

        private static JsonObject RefreshGoogleToken(Call call)
        {
            var tokens = GoogleSignIn.Refresh(call.State, call.Str("refreshToken"))
                ?? throw new LaxError(LaxResponseCode.InvalidValueForPost, "Unknown refresh token.");
            tokens["code"] = (int)LaxResponseCode.Success;
            return tokens;
        }

        private static JsonObject GetGoogleRefreshToken(Call call)
        {
            return Ok(("token", Json.Str(call.Account["googleRefreshTokens"], call.Str("clientId"))));
        }

        private static JsonObject SetGoogleRefreshToken(Call call)
        {
            var tokens = call.Account["googleRefreshTokens"] as JsonObject ?? new JsonObject();
            tokens[call.Str("clientId")] = call.Str("token");
            call.Account["googleRefreshTokens"] = tokens;
            return Ok();
        }

        #endregion

        #region Billing

        /// <summary>
        /// Invoices in the date range, newest first, at most maxCount, only PAID ones unless
        /// anyStatus.
        /// </summary>
        private static JsonObject GetBillingHistory(Call call)
        {
            bool anyStatus = call.Bool("anyStatus");
            var invoices = call.List("invoices")
                .Where(i => (anyStatus || Json.Str(i, "status") == PaidStatus) && InRange(i, "invoiceDate", call.Long("sinceDate"), call.Long("toDate")))
                .OrderByDescending(i => Json.Long(i, "invoiceDate"))
                .Take(Int(call, "maxCount") ?? int.MaxValue);
            return Ok(("invoices", Json.Copy(invoices)));
        }

        #endregion

        #region Messages

        /// <summary>
        /// After lastMessageId, in id order and at most 500; else newest first, by page.
        /// </summary>
        private static JsonObject GetMessages(Call call)
        {
            CheckLine(call, call.Str("phoneNumber"));
            long? last = call.Long("lastMessageId");
            if (last == null)
                return Records("messages", call.List("messages"), Int(call, "page"), Int(call, "pageSize"));
            var after = call.List("messages").Where(m => Json.Long(m, "id") > last).OrderBy(m => Json.Long(m, "id")).ToList();
            return Ok(("totalRowCount", after.Count), ("messages", Json.Copy(after.Take(MaxMessages))));
        }

        private static JsonObject GetMessages2(Call call)
        {
            CheckLine(call, call.Str("phoneNumber"));
            var matches = call.List("messages").Where(m => InRange(m, "date", call.Long("sinceDate"), call.Long("toDate")));
            return Records("messages", matches, Int(call, "page"), Int(call, "pageSize"));
        }

        /// <summary>
        /// The messages whose sender and recipients are exactly fromNumber and toNumbers, oldest
        /// first.
        /// </summary>
        private static JsonObject GetMessageThread(Call call)
        {
            var parties = Json.Strings(call.Request, "toNumbers").Append(call.Str("fromNumber")).ToHashSet();
            var thread = call.List("messages")
                .Where(m => parties.SetEquals(Json.Strings(m, "to").Append(Json.Str(m, "from"))))
                .OrderBy(m => Json.Long(m, "date")).ToList();
            return Ok(("totalRowCount", thread.Count), ("messages", Json.Copy(thread)));
        }

        /// <summary>
        /// Stores the message for the sender and for each recipient with a Lax account; a
        /// recipient that is not a phone number gets SMSInvalidRecipientNumber.
        /// </summary>
        private static JsonObject SendMessage(Call call)
        {
            string from = call.Str("phoneNumber") ?? call.Number;
            CheckLine(call, from);
            var to = Json.Strings(call.Request, "to").ToList();
            string attachment = call.Str("attachment");
            if (to.Count == 0 || (string.IsNullOrEmpty(call.Str("message")) && string.IsNullOrEmpty(attachment)))
                throw new LaxError(LaxResponseCode.SMSInvalidRequest, "A message needs recipients and a text or an attachment.");
            var results = new JsonArray(to.Select(n => (JsonNode)new JsonObject
            {
                ["to"] = n,
                ["code"] = (int)(IsPhoneNumber(n) ? LaxResponseCode.Success : LaxResponseCode.SMSInvalidRecipientNumber),
            }).ToArray());
            var valid = to.Where(IsPhoneNumber).ToList();
            if (valid.Count == 0)
                return new JsonObject { ["code"] = (int)LaxResponseCode.SMSInvalidRecipientNumber, ["sendResults"] = results };

            long id = call.State.NextId(), now = Json.Now();
            var message = new JsonObject
            {
                ["id"] = id,
                ["date"] = now,
                ["messageClass"] = attachment == null ? "SMS" : "MMS",
                ["subject"] = call.Str("subject"),
                ["message"] = call.Str("message"),
                ["attachment"] = null,
                ["fileName"] = call.Str("fileName"),
                ["mimeType"] = call.Str("mimeType"),
                ["from"] = from,
                ["to"] = new JsonArray(valid.Select(n => (JsonNode)n).ToArray()),
                ["isNew"] = false,
            };
            var lax = Json.Strings(call.State.Data, "laxNumbers").ToHashSet();
            var holders = new List<JsonObject> { call.Account };
            holders.AddRange(valid.Where(lax.Contains).Select(call.State.AccountByNumber).Where(a => a != null && !holders.Contains(a)));
            if (attachment != null)
            {
                byte[] data;
                try
                {
                    data = Convert.FromBase64String(attachment);
                }
                catch (FormatException)
                {
                    throw new LaxError(LaxResponseCode.SMSInvalidAttachment, "The attachment is not base64.");
                }
                if (data.Length == 0)
                    throw new LaxError(LaxResponseCode.SMSInvalidAttachmentEmpty, "The attachment is empty.");
                if (string.IsNullOrEmpty(call.Str("fileName")))
                    throw new LaxError(LaxResponseCode.SMSInvalidAttachmentFileName, "The attachment has no file name.");
                call.State.Attachments[id] = new StandInState.Attachment
                {
                    Data = data,
                    MimeType = call.Str("mimeType") ?? "application/octet-stream",
                    Numbers = holders.Select(a => Json.Str(a, "telephoneNumber")).ToHashSet(),
                };
                message["attachment"] = call.BaseUri + "/media/" + id;
            }
            foreach (var holder in holders)
            {
                var copy = (JsonObject)message.DeepClone();
                copy["isNew"] = holder != call.Account;
                Json.List(holder, "messages").Add(copy);
            }
            return Ok(("id", id), ("timestamp", now), ("sendResults", results));
        }

        private static JsonObject SetMessagesOld(Call call)
        {
            CheckLine(call, call.Str("phoneNumber"));
            var list = call.List("messages");
            foreach (var message in call.Ids("messageIds").Select(id => Find(list, "id", id, LaxResponseCode.InvalidValueForPost)).ToList())
                message["isNew"] = false;
            return Ok();
        }

        #endregion

        #region Calling and conferences

        /// <summary>
        /// The account's dial-through number, or with a location the nearest one.
        /// </summary>
        private static JsonObject GetDialThroughNumber(Call call)
        {
            CheckNumber(call.Str("number"));
            double? latitude = Json.Double(call.Request, "latitude"), longitude = Json.Double(call.Request, "longitude");
            string number = Json.Str(call.Account, "dialThroughNumber");
            if (latitude != null && longitude != null)
            {
                number = Json.Str(call.State.List("dialThroughNumbers").OrderBy(d =>
                    Math.Pow((Json.Double(d, "latitude") ?? 0) - latitude.Value, 2) + Math.Pow((Json.Double(d, "longitude") ?? 0) - longitude.Value, 2))
                    .FirstOrDefault(), "number") ?? number;
            }
            return Ok(("dialThrough", number));
        }

        private static JsonObject GetCallBack(Call call)
        {
            CheckNumber(call.Str("number"));
            CheckNumber(call.Str("requestingNumber"));
            string session = StandInState.NewToken();
            call.State.CallBacks[session] = call.Account;
            return Ok(("sessionId", session));
        }

        private static JsonObject CancelCallBack(Call call)
        {
            string session = call.Str("sessionId");
            JsonObject account;
            if (session == null || !call.State.CallBacks.TryGetValue(session, out account) || account != call.Account)
                throw new LaxError(LaxResponseCode.InvalidValueForPost, "Unknown call-back session: " + session);
            call.State.CallBacks.Remove(session);
            return Ok();
        }

        private static JsonObject Conference(Call call, string number, LaxResponseCode wrongKey)
        {
            var conference = call.State.List("conferences").OfType<JsonObject>().FirstOrDefault(c => Json.Str(c, "number") == number)
                ?? throw new LaxError(LaxResponseCode.ConfStateInvalidNumber, "Unknown conference: " + number);
            if (Json.Str(conference, "conferenceKey") != call.Str("conferenceKey"))
                throw new LaxError(wrongKey, "Wrong conference key.");
            return conference;
        }

        private static JsonObject GetConferenceState(Call call)
        {
            var conference = Conference(call, call.Str("number"), LaxResponseCode.ConfStatePermissionDenied);
            return Ok(("participants", Json.Copy(Json.List(conference, "participants"))));
        }

        private static JsonObject DropFromConference(Call call)
        {
            var conference = Conference(call, call.Str("conference"), LaxResponseCode.ConfDropPermissionDenied);
            var participants = Json.List(conference, "participants");
            participants.Remove(Find(participants, "id", call.Long("id") ?? 0, LaxResponseCode.ConfDropPermissionDenied));
            return Ok();
        }

        #endregion
    }
}
