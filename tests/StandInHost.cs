using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Pritenex;
using StandIn;

namespace Tests
{
    /// <summary>
    /// The stand-in server, hosted in the test process on a free loopback port with the tests'
    /// own data file (data/standin.json). Each test takes a fresh one, so state never leaks.
    /// </summary>
    public sealed class StandInHost : IDisposable
    {
        public const string ApiKey = "test-api-key";
        public const string Ada = "5550100";
        public const string AdaPassword = "lovelace-1815";
        public const string Bob = "5550101";
        public const string BobPassword = "builder-22";

        private readonly WebApplication _app;

        public StandInHost()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data", "standin.json");
            _app = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", data, "--Logging:LogLevel:Default", "Warning" });
            _app.StartAsync().GetAwaiter().GetResult();
            Uri = new Uri(_app.Urls.First() + "/");
        }

        public Uri Uri { get; }

        public StandInState State => _app.Services.GetRequiredService<StandInState>();

        public LaxClient Client()
        {
            return new LaxClient(Uri, ApiKey);
        }

        public LaxClient LoggedIn(string user = Ada, string password = AdaPassword)
        {
            var client = Client();
            client.LoginUser(user, password, "tests", null);
            return client;
        }

        public void Dispose()
        {
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
