/*
 * Drives WebServiceClientBase through a small subclass. SerializeToQuery turns a data-contract
 * object into form-encoded pairs. RequestMethod returns null when the answer is an empty 204. The
 * second test hosts a minimal ASP.NET Core app on a loopback port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Sfo.Api;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The query string that a web service client builds for a request that is neither POST nor
    /// PUT, and a typed answer with no body.
    /// </summary>
    public class QueryStringTests
    {
        [DataContract]
        private sealed class Search
        {
            /// <summary>
            /// DataMember names become the query keys, and Order sets the order of the pairs.
            /// </summary>
            [DataMember(Name = "$top", Order = 1)] public int Top { get; set; }
            [DataMember(Name = "$filter", Order = 2)] public string Filter { get; set; }
            [DataMember(Order = 3)] public string Missing { get; set; }
            [DataMember(Order = 4)] public List<string> Labels { get; set; }
            [DataMember(Order = 5)] public List<int> None { get; set; }
        }

        private sealed class Client : WebServiceClientBase<Client>
        {
            public Client(string uri = "http://localhost:9/") : base("query", new Uri(uri)) { }
            public string Query(object graph) => SerializeToQuery(graph);
            public T Get<T>(string path) => RequestMethod<T>(HttpMethod.Get, path, null, null);
        }

        [Fact]
        public void RequestBecomesEncodedPairs()
        {
            var search = new Search { Top = 10, Filter = "name eq 'x&y'", Labels = new List<string> { "a b", "c" }, None = new List<int>() };
            // Traced: $ becomes %24, a space becomes +, ' becomes %27 and & becomes %26. The null
            // Missing and the empty None add no pair. Each Labels item repeats its key.
            Assert.Equal("%24top=10&%24filter=name+eq+%27x%26y%27&Labels=a+b&Labels=c", new Client().Query(search));
        }

        [Fact]
        public void AnAnswerWithNoBodyGivesNoObject()
        {
            // Port 0 lets the system pick a free port, which is read back from app.Urls after
            // start.
            var app = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            app.MapGet("/search", () => Results.NoContent());
            app.StartAsync().GetAwaiter().GetResult();
            using var client = new Client(app.Urls.First() + "/");
            Assert.Null(client.Get<Search>("search"));
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
