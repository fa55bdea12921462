// A plain stand-in for the game's web API: what the stand-in server keeps in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
    /// <summary>
    /// Documents by collection (user, classroom, decoration, character, background, game, assetpack,
    /// alert, message, sharedgame, report, badge, errorreport), kept as sent. Callers hold the lock on the store.
    /// </summary>
    public sealed class Store
    {
        private readonly Dictionary<string, List<JsonObject>> _collections = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, List<string>> _lists = new Dictionary<string, List<string>>();
        private int _nextId = 1;

        public readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Roles = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly Dictionary<string, JsonObject> Subscriptions = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, JsonObject> Codes = new Dictionary<string, JsonObject>();

        public List<JsonObject> All(string collection)
        {
            if (!_collections.TryGetValue(collection, out var list))
            {
                _collections[collection] = list = new List<JsonObject>();
            }
            return list;
        }

        /// <summary>Named id lists: curated game lists and "favorites:{userId}".</summary>
        public List<string> ListOf(string name)
        {
            if (!_lists.TryGetValue(name, out var list))
            {
                _lists[name] = list = new List<string>();
            }
            return list;
        }

        public JsonObject Find(string collection, string id)
        {
            return All(collection).FirstOrDefault(d => (string)d["_id"] == id);
        }

        /// <summary>Stores a document, giving it an _id and timestamps when it has none, and returns the _id.</summary>
        public string Add(string collection, JsonObject doc)
        {
            var id = (string)doc["_id"];
            if (string.IsNullOrEmpty(id))
            {
                id = (_nextId++).ToString("x24");
                doc["_id"] = id;
            }
            var now = DateTime.UtcNow.ToString("o");
            doc["createdAt"] ??= now;
            doc["updatedAt"] = now;
            All(collection).RemoveAll(d => (string)d["_id"] == id);
            All(collection).Add(doc);
            return id;
        }

        public string AddUser(string username, string email, string password, string role)
        {
            var id = Add("user", new JsonObject
            {
                ["username"] = username, ["email"] = email, ["status"] = "active",
                ["activationCodes"] = new JsonArray(), ["classrooms"] = new JsonArray(), ["badges"] = new JsonArray(),
                ["avatar"] = BlankAvatar()
            });
            Passwords[id] = password;
            Roles[id] = role;
            return id;
        }

        /// <summary>A blank 13x13 frame, as the game's Frame reads it: every block slot 0, the identity palette lookup.</summary>
        private static JsonObject BlankAvatar()
        {
            return new JsonObject
            {
                ["blockColors"] = new JsonArray(Enumerable.Range(0, 13 * 13).Select(i => (JsonNode)0).ToArray()),
                ["paletteLookup"] = new JsonArray(Enumerable.Range(0, 9).Select(i => (JsonNode)i).ToArray()),
                ["width"] = 13, ["height"] = 13, ["pivotX"] = 0.5, ["pivotY"] = 0.5
            };
        }

        public string OpenSession(string userId)
        {
            return Sessions[userId] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        }

        public string AddClassroom(string code, string classname, string[] studentIds)
        {
            var students = new JsonArray();
            foreach (var studentId in studentIds)
            {
                var user = Find("user", studentId);
                students.Add(new JsonObject { ["_id"] = studentId, ["username"] = (string)user?["username"], ["status"] = "active", ["avatar"] = user?["avatar"]?.DeepClone() });
            }
            return Add("classroom", new JsonObject
            {
                ["classname"] = classname, ["description"] = "", ["students"] = students,
                ["status"] = "active", ["code"] = code, ["arcadeEnabled"] = true
            });
        }

        /// <summary>A classroom found by its code or its _id.</summary>
        public JsonObject Classroom(string codeOrId)
        {
            return All("classroom").FirstOrDefault(c => (string)c["code"] == codeOrId || (string)c["_id"] == codeOrId);
        }

        public JsonObject Subscription(string ownerId, bool isExpired, int daysRemaining, bool isTrial, bool isLifetimeMembership)
        {
            JsonObject flags()
            {
                return new JsonObject
                {
                    ["isTrial"] = isTrial, ["isLifetimeMembership"] = isLifetimeMembership,
                    ["isExpired"] = isExpired, ["daysRemaining"] = daysRemaining
                };
            }
            var subscription = flags();
            subscription["_id"] = ownerId;
            subscription["activeCode"] = flags();
            return subscription;
        }
    }
}
