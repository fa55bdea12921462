// A plain stand-in for the game's web API: an in-memory server on loopback that answers the paths
// the game's WebDataService calls under /v3. Started by Program (port 8080) or in-process by tests.
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ServerStandIn
{
    /// <summary>
    /// A running stand-in server. Start(0) takes a free loopback port; Url is "http://127.0.0.1:port"
    /// (the API root is Url + "/v3"). The subscription is answered expired and an activation code
    /// unknown unless the test itself calls SetSubscription / SetActivationCode.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        private readonly WebApplication _app;

        public string Url { get; }
        public Store Store { get; }

        private WebServer(WebApplication app, string url, Store store)
        {
            _app = app;
            Url = url;
            Store = store;
        }

        public static WebServer Start(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                if (port == 0)
                {
                    options.Listen(IPAddress.Loopback, 0);
                }
                else
                {
                    options.ListenLocalhost(port);
                }
            });
            var app = builder.Build();
            var store = new Store();
            Routes.Map(app, store);
            // Started and stopped off the caller's thread: a test's thread may carry a frame-loop
            // SynchronizationContext that would hold the continuations.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            int boundPort = new Uri(address.Replace("[::1]", "127.0.0.1").Replace("localhost", "127.0.0.1")).Port;
            return new WebServer(app, "http://127.0.0.1:" + boundPort, store);
        }

        /// <summary>Blocks until the process is asked to stop (Ctrl+C or SIGTERM).</summary>
        public void WaitForShutdown()
        {
            Task.Run(() => _app.WaitForShutdownAsync()).GetAwaiter().GetResult();
        }

        private bool _disposed;

        /// <summary>Stops the server; a second call does nothing.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Task.Run(() => _app.StopAsync()).GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        /// <summary>Adds a user and returns its _id. role: consumer, educator or student.</summary>
        public string AddUser(string username, string email, string password, string role = "consumer")
        {
            lock (Store) { return Store.AddUser(username, email, password, role); }
        }

        /// <summary>Opens a session for a user as a login would and returns its token.</summary>
        public string OpenSession(string userId)
        {
            lock (Store) { return Store.OpenSession(userId); }
        }

        /// <summary>Adds a classroom with the given students and returns its _id.</summary>
        public string AddClassroom(string code, string classname, params string[] studentIds)
        {
            lock (Store) { return Store.AddClassroom(code, classname, studentIds); }
        }

        /// <summary>Sets the subscription of a user or classroom _id (expired until this is called).</summary>
        public void SetSubscription(string ownerId, bool isExpired, int daysRemaining, bool isTrial = false, bool isLifetimeMembership = false)
        {
            lock (Store) { Store.Subscriptions[ownerId] = Store.Subscription(ownerId, isExpired, daysRemaining, isTrial, isLifetimeMembership); }
        }

        /// <summary>Makes an activation code known (unknown until this is called).</summary>
        public void SetActivationCode(string code, int daysValidAfterActivation, bool isTrial = false, bool isLifetimeMembership = false)
        {
            lock (Store)
            {
                Store.Codes[code] = new JsonObject
                {
                    ["_id"] = code, ["gluId"] = code, ["studentCount"] = 0, ["freeStudentCount"] = 0,
                    ["daysValidAfterActivation"] = daysValidAfterActivation, ["isTrial"] = isTrial, ["isLifetimeMembership"] = isLifetimeMembership
                };
            }
        }

        /// <summary>Adds a global alert for a type ("all", "educator", "student") and returns its _id.</summary>
        public string AddAlert(string type, string title, string message, bool dismissible = true)
        {
            lock (Store)
            {
                return Store.Add("alert", new JsonObject { ["type"] = type, ["title"] = title, ["message"] = message, ["dismissible"] = dismissible });
            }
        }

        /// <summary>Adds a new message to a user and returns its _id.</summary>
        public string AddMessage(string toUserId, string fromUserId, string fromUsername, string message)
        {
            lock (Store)
            {
                return Store.Add("message", new JsonObject
                {
                    ["toUserId"] = toUserId, ["fromUserId"] = fromUserId, ["fromUsername"] = fromUsername,
                    ["message"] = message, ["status"] = "new"
                });
            }
        }

        /// <summary>Adds a document (asset pack, badge, asset...) given as JSON to a collection and returns its _id.</summary>
        public string Add(string collection, string json)
        {
            lock (Store) { return Store.Add(collection, JsonNode.Parse(json).AsObject()); }
        }

        /// <summary>The error reports the game posted (subject, body, sender), oldest first.</summary>
        public JsonObject[] ErrorReports()
        {
            lock (Store) { return Store.All("errorreport").Select(r => (JsonObject)r.DeepClone()).ToArray(); }
        }

        /// <summary>Puts a shared game on one of the curated lists: featuredgames, homegames, eventgames.</summary>
        public void AddToList(string list, string sharedGameId)
        {
            lock (Store) { Store.ListOf(list).Add(sharedGameId); }
        }
    }
}
