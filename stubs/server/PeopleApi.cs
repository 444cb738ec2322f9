// Stand-in for Google's People API (people.googleapis.com), at the paths that the People client
// stand-in (stubs/google) calls: the signed-in user's connections, page by page and with sync
// tokens, new contacts and contact groups. Each answers 401 without a bearer access token issued
// by the sign-in stand-in. The people, groups and photos come from the data file; photos are
// served here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    /// <summary>
    /// Maps the People API routes onto the web application. Each handler works under the shared
    /// state's lock, and all but the photo route check the bearer token first. A new contact raises
    /// the change counter and records that value against its name. A listing with a sync token
    /// therefore returns only the people added since that value, plus the removed ones, marked
    /// deleted.
    /// </summary>
    public static class PeopleApi
    {
        private const string PhotoPath = "/google/photos/";

        public static void Map(WebApplication app, StandInState state)
        {
            // The real API requires the personFields query and answers 400 without it. This stub
            // never reads it and returns every field of each person, and it sets no upper limit of
            // 1000 on pageSize.
            app.MapGet("/v1/people/me/connections", (HttpContext context, string syncToken, bool? requestSyncToken, int? pageSize, string pageToken) =>
            {
                lock (state.Sync)
                {
                    if (!Authorized(state, context))
                        return Unauthorized();
                    var people = Json.Items(state.Google, "people");
                    var reply = new JsonObject();
                    if (syncToken != null)
                    {
                        long since;
                        if (!long.TryParse(syncToken, out since) || since > state.PeopleVersion)
                            return Error(StatusCodes.Status400BadRequest, "Sync token is expired.", "INVALID_ARGUMENT");
                        var removed = state.PeopleRemoved.Where(r => r.Value > since)
                            .Select(r => new JsonObject { ["resourceName"] = r.Key, ["metadata"] = new JsonObject { ["deleted"] = true } });
                        people = people.Where(p => state.PeopleAdded.GetValueOrDefault(Json.Str(p, "resourceName")) > since).Concat(removed);
                    }
                    // A page token is the number of connections that earlier pages held; a sync
                    // token comes on the last page, and only when it is asked for.
                    int skip = pageToken == null ? 0 : int.Parse(pageToken), size = pageSize ?? 100;
                    var all = people.ToList();
                    reply["connections"] = new JsonArray(all.Skip(skip).Take(size).Select(p => (JsonNode)WithPhotoUrls(p, context)).ToArray());
                    if (skip + size < all.Count)
                        reply["nextPageToken"] = (skip + size).ToString();
                    else if (requestSyncToken == true)
                        reply["nextSyncToken"] = state.PeopleVersion.ToString();
                    return Results.Content(reply.ToJsonString(), "application/json");
                }
            });
            app.MapPost("/v1/people:createContact", async (HttpContext context) =>
            {
                var person = await JsonNode.ParseAsync(context.Request.Body) as JsonObject;
                lock (state.Sync)
                {
                    if (!Authorized(state, context))
                        return Unauthorized();
                    if (person == null)
                        return Error(StatusCodes.Status400BadRequest, "A person is needed.", "INVALID_ARGUMENT");
                    string resourceName = "people/c" + state.NextId();
                    person["resourceName"] = resourceName;
                    Json.List(state.Google, "people").Add(person);
                    state.PeopleAdded[resourceName] = ++state.PeopleVersion;
                    return Results.Content(person.ToJsonString(), "application/json");
                }
            });
            app.MapGet("/v1/contactGroups/{id}", (HttpContext context, string id) =>
            {
                lock (state.Sync)
                {
                    if (!Authorized(state, context))
                        return Unauthorized();
                    var group = Json.Items(state.Google, "contactGroups").FirstOrDefault(g => Json.Str(g, "resourceName") == "contactGroups/" + id);
                    return group == null
                        ? Error(StatusCodes.Status404NotFound, "Requested entity was not found.", "NOT_FOUND")
                        : Results.Content(group.ToJsonString(), "application/json");
                }
            });
            app.MapGet(PhotoPath + "{name}", (string name) =>
            {
                lock (state.Sync)
                {
                    string photo = Json.Str(state.Google["photos"], name);
                    return photo == null ? Results.NotFound() : Results.Bytes(Convert.FromBase64String(photo), "image/jpeg");
                }
            });
        }

        private static bool Authorized(StandInState state, HttpContext context)
        {
            string header = context.Request.Headers.Authorization;
            DateTime expires;
            return header != null && header.StartsWith("Bearer ")
                && state.GoogleAccessTokens.TryGetValue(header.Substring("Bearer ".Length), out expires) && expires > DateTime.UtcNow;
        }

        private static IResult Unauthorized()
        {
            return Error(StatusCodes.Status401Unauthorized, "Request had invalid authentication credentials.", "UNAUTHENTICATED");
        }

        private static IResult Error(int status, string message, string reason)
        {
            var error = new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message, ["status"] = reason } };
            return Results.Content(error.ToJsonString(), "application/json", null, status);
        }

        /// <summary>
        /// A copy of the person whose photos served here have this server's address.
        /// </summary>
        private static JsonNode WithPhotoUrls(JsonNode person, HttpContext context)
        {
            var copy = person.DeepClone();
            foreach (var photo in Json.Items(copy, "photos"))
            {
                string url = Json.Str(photo, "url");
                if (url != null && url.StartsWith(PhotoPath))
                    photo["url"] = context.Request.Scheme + "://" + context.Request.Host + url;
            }
            return copy;
        }
    }
}
