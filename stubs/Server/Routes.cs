// A plain stand-in for the game's web API: the paths under /v3 that WebDataService calls, answered
// from the in-memory Store. Success is 200 with a JSON object or array; errors carry
// {"message", "error": {"httpStatusCode", "type"}} with the game's ServerError types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ServerStandIn
{
    public static class Routes
    {
        private static readonly string[] AssetTypes = { "decoration", "character", "background", "game" };
        private static readonly string[] LibraryKeys = { "decorations", "characters", "backgrounds", "games" };

        /// <summary>Mutating calls that go out before a session exists and so carry no signature.</summary>
        private static readonly HashSet<string> Unsigned = new HashSet<string> { "user/login", "student/login", "consumer", "requestPasswordReset", "validatePassword/{id}" };

        private sealed class Call
        {
            public HttpContext Context;
            public JsonObject Body;
            public string UserId;
            public string this[string name] => Context.Request.RouteValues.TryGetValue(name, out var v) ? v as string : Context.Request.Query[name].FirstOrDefault();
        }

        public static void Map(WebApplication app, Store store)
        {
            void route(string method, string pattern, Func<Call, IResult> handler)
            {
                app.MapMethods("/v3/" + pattern, new[] { method }, async (HttpContext context) =>
                {
                    var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                    var call = new Call { Context = context, Body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject() };
                    lock (store)
                    {
                        if (method != "GET" && !Unsigned.Contains(pattern) && !CheckSignature(context, store, out call.UserId))
                        {
                            return Error(401, "AuthenticationError", "Request signature is missing or wrong");
                        }
                        return handler(call);
                    }
                });
            }

            // The music bucket: the lookup of placeholder tracks, and each track's bundle as the
            // AssetBundle stand-in reads it (a silent clip and a blank cover, named as the game loads them).
            string lookup;
            using (var reader = new StreamReader(typeof(Routes).Assembly.GetManifestResourceStream("lookup.v2.json")))
            {
                lookup = reader.ReadToEnd();
            }
            var bundles = JsonNode.Parse(lookup).AsArray().Select(t => (string)t["bundle"]).ToHashSet();
            app.MapGet("/music/lookup.v2.json", () => Results.Text(lookup, "application/json", Encoding.UTF8, 200));
            app.MapGet("/music/macos/{bundle}", (string bundle) => bundles.Contains(bundle)
                ? Results.Text("AudioClip " + bundle + "\nSprite " + bundle + "_Cover\n", "text/plain", Encoding.UTF8, 200)
                : Error(404, "NotFoundError", "No such bundle"));

            // Health and sessions
            route("GET", "health", c => Ok(new JsonObject { ["message"] = "ok", ["version"] = "1.0.0" }));
            route("POST", "user/verifySession", c => Ok(new JsonObject { ["message"] = "ok", ["version"] = "1.0.0" }));
            route("POST", "user/login", c =>
            {
                var login = Header(c, "bloxels-user");
                var user = store.All("user").FirstOrDefault(u => string.Equals((string)u["email"], login, StringComparison.OrdinalIgnoreCase) || (string)u["username"] == login);
                return Login(store, user, c, store.Roles.GetValueOrDefault((string)user?["_id"] ?? "") != "student", out var id) ?? LoggedIn(store, id);
            });
            route("POST", "student/login", c =>
            {
                var classroom = store.Classroom((string)c.Body["session"]);
                var username = Header(c, "bloxels-user");
                var meta = classroom?["students"].AsArray().FirstOrDefault(s => string.Equals((string)s["username"], username, StringComparison.OrdinalIgnoreCase));
                var student = meta == null ? null : store.Find("user", (string)meta["_id"]);
                var refused = Login(store, student, c, true, out var id);
                if (refused != null)
                {
                    return refused;
                }
                // A student signed in elsewhere is refused until the login asks to log the other session out.
                if (store.Sessions.ContainsKey(id) && !((bool?)c.Body["logoutOthers"] ?? false))
                {
                    return Error(409, "AccountActiveError", "The account is signed in on another device");
                }
                return LoggedIn(store, id);
            });
            route("POST", "user/logout", c =>
            {
                store.Sessions.Remove(c.UserId);
                return Ok(new JsonObject());
            });
            route("POST", "requestPasswordReset", c => Ok(new JsonObject()));
            route("POST", "validatePassword/{id}", c =>
            {
                // A student with no PIN sets it before having a session; a PIN once set changes only from a signed session.
                if (!string.IsNullOrEmpty(store.Passwords.GetValueOrDefault(c["id"])) && !CheckSignature(c.Context, store, out _))
                {
                    return Error(401, "AuthenticationError", "Request signature is missing or wrong");
                }
                if (string.IsNullOrEmpty((string)c.Body["password"]))
                {
                    return Error(400, "MissingFieldError", "password is required");
                }
                store.Passwords[c["id"]] = (string)c.Body["password"];
                return Ok(new JsonObject());
            });
            route("GET", "user/{id}/securitystatus", c =>
            {
                var noPin = store.Roles.GetValueOrDefault(c["id"]) == "student" && string.IsNullOrEmpty(store.Passwords.GetValueOrDefault(c["id"]));
                var status = noPin ? "outdated" : store.Sessions.ContainsKey(c["id"]) ? "active" : "loggedout";
                return Ok(new JsonObject { ["status"] = new JsonObject { ["app"] = status, ["hub"] = status } });
            });

            // Subscriptions and activation codes: expired and unknown unless a test set them
            route("GET", "user/{id}/subscription", c => Ok(store.Subscriptions.GetValueOrDefault(c["id"]) ?? store.Subscription(c["id"], true, 0, false, false)));
            route("GET", "classroom/{id}/subscription", c => Ok(store.Subscriptions.GetValueOrDefault(c["id"]) ?? store.Subscription(c["id"], true, 0, false, false)));
            route("GET", "code/{code}", c => store.Codes.TryGetValue(c["code"], out var code) ? Ok(code) : Error(404, "NotFoundError", "Unknown activation code"));

            // Users
            route("POST", "consumer", c =>
            {
                var username = (string)c.Body["username"];
                var email = (string)c.Body["email"];
                var code = (string)c.Body["activationCode"];
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty((string)c.Body["plainPassword"]))
                {
                    return Error(400, "MissingFieldError", "username, email and password are required");
                }
                if (store.All("user").Any(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase) || string.Equals((string)u["username"], username, StringComparison.OrdinalIgnoreCase)))
                {
                    return Error(409, "DuplicateEntryError", "A user with this email or username exists");
                }
                if (!string.IsNullOrEmpty(code) && !store.Codes.ContainsKey(code))
                {
                    return Error(404, "NotFoundError", "Unknown activation code");
                }
                var id = store.AddUser(username, email, (string)c.Body["plainPassword"], "consumer");
                if (!string.IsNullOrEmpty(code))
                {
                    store.Find("user", id)["activationCodes"].AsArray().Add(code);
                }
                return Ok(store.Find("user", id));
            });
            route("GET", "user", c =>
            {
                var query = JsonNode.Parse(c["q"] ?? "{}").AsObject();
                return Ok(Array(store.All("user").Where(u => query.All(p => string.Equals((string)u[p.Key.Replace("_lower", "")], (string)p.Value, StringComparison.OrdinalIgnoreCase)))));
            });
            route("GET", "user/{id}", c => Found(store.Find("user", c["id"])));
            route("PUT", "user/{id}", c =>
            {
                var user = store.Find("user", c["id"]);
                if (user == null)
                {
                    return Error(404, "NotFoundError", "No such user");
                }
                foreach (var field in c.Body.Where(p => p.Value != null && (string)(p.Value as JsonValue)?.ToString() != "").ToList())
                {
                    user[field.Key] = field.Value.DeepClone();
                }
                return Ok(user);
            });

            // Classrooms
            route("GET", "classroom/{code}", c => Found(store.Classroom(c["code"])));
            route("GET", "classroom/{code}/badges", c => Ok(Array(store.All("badge").Where(b => (string)b["classCode"] == c["code"]))));
            route("GET", "classroom/{code}/user/{id}/badges", c => Ok(store.Find("user", c["id"])?["badges"]?.DeepClone() ?? new JsonArray()));
            route("GET", "classroom/{code}/library", c =>
            {
                var ids = store.ListOf("packs:" + c["code"]);
                return Ok(new JsonObject { ["assetpacks"] = Strings(ids.Count > 0 ? ids : store.All("assetpack").Select(p => (string)p["_id"])) });
            });
            route("POST", "classroom/{code}/library/{type}", c => Ok(new JsonObject()));
            route("POST", "classroom/{code}/library/{type}/{id}", c =>
            {
                var list = store.ListOf("library:" + c["code"]);
                if (!list.Contains(c["id"]))
                {
                    list.Add(c["id"]);
                }
                return Ok(new JsonObject());
            });

            // Assets
            foreach (var type in AssetTypes)
            {
                var assetType = type;
                Func<Call, IResult> put = c =>
                {
                    store.Add(assetType, c.Body);
                    return Ok(c.Body);
                };
                route("PUT", assetType, put);
                route("PUT", "sop/" + assetType, put);
                route("GET", assetType + "/{id}", c => Found(store.Find(assetType, c["id"])));
                route("DELETE", assetType + "/{id}", c => store.All(assetType).RemoveAll(d => (string)d["_id"] == c["id"]) > 0 ? Ok(new JsonObject()) : Error(404, "NotFoundError", "No such " + assetType));
            }
            route("GET", "game", c =>
            {
                int.TryParse(c["limit"], out var limit);
                int.TryParse(c["skip"], out var skip);
                return Ok(Array(store.All("game").Skip(skip).Take(limit > 0 ? limit : 20)));
            });
            route("GET", "user/{id}/background/random", c => Random(store.All("background").Where(b => (string)b["owner"] == c["id"])));
            route("GET", "classroom/{code}/user/{id}/background/random", c => Random(store.All("background").Where(b => store.ListOf("library:" + c["code"]).Contains((string)b["_id"]))));

            // Asset packs and library queries
            route("GET", "assetpack", c => Ok(Array(store.All("assetpack"))));
            route("GET", "assetpacklist", c => Ok(Strings(store.All("assetpack").Select(p => (string)p["_id"]))));
            route("POST", "assetpack/{id}/query/load", c =>
            {
                var pack = store.Find("assetpack", c["id"]);
                if (pack == null)
                {
                    return Error(404, "NotFoundError", "No such asset pack");
                }
                var ids = new HashSet<string>(new[] { "decorations", "characters", "backgrounds" }.SelectMany(k => (pack[k] as JsonArray ?? new JsonArray()).Select(n => (string)n)));
                return Ok(LibraryIds(store, c.Body, d => ids.Contains((string)d["_id"])));
            });
            route("POST", "classroom/{id}/library/query/load", c =>
            {
                var classroom = store.Classroom(c["id"]);
                var ids = store.ListOf("library:" + (string)classroom?["code"]);
                return Ok(LibraryIds(store, c.Body, d => ids.Contains((string)d["_id"])));
            });
            route("POST", "user/{id}/library/query/load", c => Ok(LibraryIds(store, c.Body, d => (string)d["owner"] == c["id"])));
            route("POST", "library/query", c =>
            {
                var response = new JsonObject();
                for (int i = 0; i < AssetTypes.Length; i++)
                {
                    var items = new JsonArray();
                    foreach (var id in (c.Body[LibraryKeys[i]] as JsonArray ?? new JsonArray()).Select(n => (string)n))
                    {
                        var doc = store.Find(AssetTypes[i], id);
                        if (doc != null)
                        {
                            items.Add(DisplayMeta(store, AssetTypes[i], doc));
                        }
                    }
                    response[LibraryKeys[i]] = items;
                }
                return Ok(response);
            });

            // Alerts and messages
            route("GET", "alert/{type}", c => Ok(Array(store.All("alert").Where(a => (string)a["type"] == c["type"] || (string)a["type"] == "all"))));
            route("GET", "user/{id}/message/read", c => Ok(Array(store.All("message").Where(m => (string)m["toUserId"] == c["id"] && (string)m["status"] == "read"))));
            route("GET", "user/{id}/message/new", c => Ok(Array(store.All("message").Where(m => (string)m["toUserId"] == c["id"] && (string)m["status"] == "new"))));
            route("PUT", "message/{id}", c =>
            {
                var message = store.Find("message", c["id"]);
                if (message == null)
                {
                    return Error(404, "NotFoundError", "No such message");
                }
                message["status"] = (string)c.Body["status"];
                return Ok(message);
            });

            // Shared games (the arcade), favourites and reports
            route("POST", "playandshare/games", c =>
            {
                var game = store.Find("game", (string)c.Body["gameId"]);
                if (game == null)
                {
                    return Error(404, "NotFoundError", "No such game");
                }
                var shared = store.All("sharedgame").FirstOrDefault(s => (string)s["sharedGame"] == (string)game["_id"]);
                int n = store.All("sharedgame").Count;
                var meta = new JsonObject
                {
                    ["_id"] = (string)shared?["_id"], ["sharedGame"] = (string)game["_id"], ["author"] = (string)store.Find("user", c.UserId)?["username"],
                    ["sharedGameScreenshot"] = new JsonObject { ["_id"] = (string)game["_id"], ["screenshot"] = (string)c.Body["screenshot"] },
                    ["playCount"] = (int?)shared?["playCount"] ?? 0, ["title"] = (string)game["title"], ["gameOwnerId"] = (string)game["owner"],
                    ["status"] = "active", ["builtWithVersion"] = (string)game["builtWithVersion"], ["tags"] = c.Body["tags"]?.DeepClone() ?? new JsonArray(),
                    ["coordinate"] = shared?["coordinate"]?.DeepClone() ?? new JsonArray(100 + n / 900, 100 + n % 900),
                    ["subject"] = "", ["engineType"] = (int?)game["engineType"] ?? 0
                };
                store.Add("sharedgame", meta);
                return Ok(meta);
            });
            route("GET", "playandshare/games", c =>
            {
                IEnumerable<JsonObject> games = store.All("sharedgame");
                if (c["author"] != null)
                {
                    games = games.Where(s => (string)s["gameOwnerId"] == c["author"]);
                }
                if (c["classCode"] != null)
                {
                    games = games.Where(s => (string)store.Find("game", (string)s["sharedGame"])?["classroomCode"] == c["classCode"]);
                }
                games = c["sort"] == "popular" ? games.OrderByDescending(s => (int)s["playCount"]) : games.Reverse();
                return Page(c, games.ToList());
            });
            foreach (var list in new[] { "featuredgames", "homegames", "eventgames" })
            {
                var name = list;
                route("GET", "playandshare/" + name, c => Page(c, store.ListOf(name).Select(id => store.Find("sharedgame", id)).Where(s => s != null).ToList()));
            }
            route("GET", "playandshare/games/search", c =>
            {
                bool has(JsonObject s, string key, string text) => text != null && (((string)s[key]) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase);
                bool tagged(JsonObject s, string tags) => tags != null && tags.Split(',').Any(t => (s["tags"] as JsonArray ?? new JsonArray()).Any(n => string.Equals((string)n, t, StringComparison.OrdinalIgnoreCase)));
                var coordinate = c["coord"];
                return Page(c, store.All("sharedgame").Where(s =>
                    has(s, "title", c["title"]) || tagged(s, c["tags"]) ||
                    has(s, "title", c["term"]) || has(s, "author", c["term"]) || tagged(s, c["term"]) ||
                    (coordinate != null && string.Concat(s["coordinate"].AsArray().Select(n => (int)n)) == coordinate)).ToList());
            });
            route("GET", "playandshare/games/{id}", c =>
            {
                var shared = store.Find("sharedgame", c["id"]);
                return Found(store.Find("game", shared != null ? (string)shared["sharedGame"] : c["id"]));
            });
            route("GET", "playandshare/games/{id}/play", c =>
            {
                var shared = store.Find("sharedgame", c["id"]);
                if (shared == null)
                {
                    return Error(404, "NotFoundError", "No such shared game");
                }
                shared["playCount"] = (int)shared["playCount"] + 1;
                return Ok(new JsonObject { ["playCount"] = (int)shared["playCount"] });
            });
            route("POST", "playandshare/games/{id}/report", c =>
            {
                if (store.Find("sharedgame", c["id"]) == null)
                {
                    return Error(404, "NotFoundError", "No such shared game");
                }
                c.Body["sharedGameMeta"] = c["id"];
                store.Add("report", c.Body);
                return Ok(c.Body);
            });
            route("DELETE", "playandshare/games/{id}", c => store.All("sharedgame").RemoveAll(s => (string)s["_id"] == c["id"]) > 0 ? Ok(new JsonObject()) : Error(404, "NotFoundError", "No such shared game"));
            route("GET", "game/{id}/shared", c => Found(store.All("sharedgame").FirstOrDefault(s => (string)s["sharedGame"] == c["id"])));
            route("GET", "user/{id}/favorites", c =>
            {
                var ids = store.ListOf("favorites:" + c["id"]);
                if (c["populated"] == "true")
                {
                    return Page(c, ids.Select(id => store.Find("sharedgame", id)).Where(s => s != null).ToList());
                }
                return Ok(Strings(ids));
            });
            route("PUT", "user/{id}/favorites/{game}", c =>
            {
                var ids = store.ListOf("favorites:" + c["id"]);
                if (!ids.Contains(c["game"]))
                {
                    ids.Add(c["game"]);
                }
                return Ok(new JsonObject { ["favorites"] = Strings(ids) });
            });
            route("DELETE", "user/{id}/favorites/{game}", c =>
            {
                store.ListOf("favorites:" + c["id"]).Remove(c["game"]);
                return Ok(new JsonObject { ["favorites"] = Strings(store.ListOf("favorites:" + c["id"])) });
            });

            // The error-report service that FrontInterface posts to (its address redirected here):
            // each report is kept as sent.
            app.MapPost("/channels/{channel}/incoming_messages", async (HttpContext context) =>
            {
                var report = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                lock (store) { store.All("errorreport").Add(report); }
                return Ok(new JsonObject());
            });
        }

        /// <summary>
        /// As the game signs: before login bloxels-auth holds "ESCAPE:" and the URL-escaped password;
        /// after it, bloxels-user holds the user id and bloxels-auth the lower-case hex HMAC-SHA256,
        /// keyed with the session token, of "1:" and the lower-cased path.
        /// </summary>
        private static bool CheckSignature(HttpContext context, Store store, out string userId)
        {
            userId = Header(context, "bloxels-user");
            var signature = context.Request.Headers["bloxels-auth"].FirstOrDefault();
            if (userId == null || signature == null || !store.Sessions.TryGetValue(userId, out var token))
            {
                return false;
            }
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(token)))
            {
                var path = (context.Request.PathBase + context.Request.Path).ToString().ToLowerInvariant();
                var expected = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes("1:" + path))).ToLowerInvariant();
                return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(signature));
            }
        }

        /// <summary>Checks the login's password; null when it is right, else the error to answer.</summary>
        private static IResult Login(Store store, JsonObject user, Call call, bool roleAllowed, out string id)
        {
            var secret = call.Context.Request.Headers["bloxels-auth"].FirstOrDefault() ?? "";
            var password = secret.StartsWith("ESCAPE:") ? Uri.UnescapeDataString(secret.Substring("ESCAPE:".Length)) : secret;
            id = (string)user?["_id"];
            if (user == null || !roleAllowed || store.Passwords.GetValueOrDefault(id) != password)
            {
                return Error(401, "AuthenticationError", "Wrong login or password");
            }
            return null;
        }

        /// <summary>Opens a session (ending any other of the user's) and answers it as the game's SecurityInfo.</summary>
        private static IResult LoggedIn(Store store, string id)
        {
            return Ok(new JsonObject { ["user"] = id, ["token"] = store.OpenSession(id), ["status"] = "active", ["role"] = store.Roles[id] });
        }

        private static JsonObject LibraryIds(Store store, JsonObject request, Func<JsonObject, bool> filter)
        {
            var term = (string)request["searchTerm"] ?? "";
            var sortField = string.IsNullOrEmpty((string)request["sortField"]) ? "_id" : (string)request["sortField"];
            var ascending = (bool?)request["sortAscending"] ?? false;
            var response = new JsonObject();
            for (int i = 0; i < AssetTypes.Length; i++)
            {
                var docs = store.All(AssetTypes[i]).Where(filter).Where(d => ((string)d["title"] ?? "").Contains(term, StringComparison.OrdinalIgnoreCase));
                docs = ascending ? docs.OrderBy(d => d[sortField]?.ToString(), StringComparer.Ordinal) : docs.OrderByDescending(d => d[sortField]?.ToString(), StringComparer.Ordinal);
                response[LibraryKeys[i]] = Strings(docs.Select(d => (string)d["_id"]));
            }
            return response;
        }

        /// <summary>The title, owner name and one picture of an asset, as the library lists it.</summary>
        private static JsonObject DisplayMeta(Store store, string type, JsonObject doc)
        {
            var owner = (string)doc["owner"];
            JsonNode frame;
            switch (type)
            {
                case "decoration": frame = doc["frames"]?[0]; break;
                case "character": frame = doc["states"]?[0]?["frames"]?[0]; break;
                case "background": frame = new JsonObject { ["blockColors"] = doc["blockColors"]?.DeepClone(), ["paletteLookup"] = doc["paletteLookup"]?.DeepClone(), ["width"] = doc["width"]?.DeepClone(), ["height"] = doc["height"]?.DeepClone() }; break;
                default: frame = doc["cover"]; break;
            }
            var meta = new JsonObject
            {
                ["_id"] = (string)doc["_id"], ["ownerName"] = (string)store.Find("user", owner)?["username"] ?? owner,
                ["title"] = (string)doc["title"], ["frame"] = frame?.DeepClone()
            };
            if (type == "game")
            {
                meta["cartridge"] = doc["cartridge"]?.DeepClone();
                meta["color"] = doc["color"]?.DeepClone();
            }
            return meta;
        }

        /// <summary>A page after the "from" id, of "limit" items (20 by default), with the next-page / previous-page headers.</summary>
        private static IResult Page(Call call, List<JsonObject> items)
        {
            int start = string.IsNullOrEmpty(call["from"]) ? 0 : items.FindIndex(s => (string)s["_id"] == call["from"]) + 1;
            int limit = int.TryParse(call["limit"], out var l) && l > 0 ? l : 20;
            call.Context.Response.Headers["next-page"] = (start + limit < items.Count) ? "true" : "false";
            call.Context.Response.Headers["previous-page"] = start > 0 ? "true" : "false";
            return Ok(Array(items.Skip(start).Take(limit)));
        }

        private static IResult Random(IEnumerable<JsonObject> candidates)
        {
            var list = candidates.ToList();
            return list.Count == 0 ? Error(404, "NotFoundError", "No background") : Ok(list[System.Random.Shared.Next(list.Count)]);
        }

        private static string Header(HttpContext context, string name)
        {
            var value = context.Request.Headers[name].FirstOrDefault();
            return value == null || value.Contains('@') ? value : Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        private static string Header(Call call, string name) => Header(call.Context, name);

        private static IResult Found(JsonObject doc) => doc == null ? Error(404, "NotFoundError", "Not found") : Ok(doc);

        private static IResult Ok(JsonNode body) => Results.Text(body.ToJsonString(), "application/json", Encoding.UTF8, 200);

        private static IResult Error(int status, string type, string message) =>
            Results.Text(new JsonObject { ["message"] = message, ["error"] = new JsonObject { ["httpStatusCode"] = status, ["type"] = type } }.ToJsonString(), "application/json", Encoding.UTF8, status);

        private static JsonArray Array(IEnumerable<JsonObject> docs) => new JsonArray(docs.Select(d => (JsonNode)d.DeepClone()).ToArray());

        private static JsonArray Strings(IEnumerable<string> ids) => new JsonArray(ids.Select(id => (JsonNode)JsonValue.Create(id)).ToArray());
    }
}
