// Stand-in server for the outside services that the libraries talk to: the Lax web service
// (LaxService.cs), Google's sign-in (GoogleSignIn.cs) and Google's People API (PeopleApi.cs),
// sharing one state. It binds to 127.0.0.1 and keeps its state in memory, loaded at start from one
// data file: data.json beside the program, or the file given with --data <path>.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace StandIn
{
    public static class StandInServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// Builds the server from command-line arguments (--urls, --data); the caller starts it.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            string data = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var state = StandInState.Load(data);
            builder.Services.AddSingleton(state);
            // Google's client library sends its bodies gzipped.
            builder.Services.AddRequestDecompression();
            var app = builder.Build();
            app.UseRequestDecompression();
            LaxService.Map(app, state);
            GoogleSignIn.Map(app, state);
            PeopleApi.Map(app, state);
            return app;
        }

        public static void Main(string[] args)
        {
            Build(args).Run();
        }
    }
}
