using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sfo.Api;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The query string that a web service client builds for a request that is neither POST nor
    /// PUT.
    /// </summary>
    public class QueryStringTests
    {
        [DataContract]
        private sealed class Search
        {
            [DataMember(Name = "$top", Order = 1)] public int Top { get; set; }
            [DataMember(Name = "$filter", Order = 2)] public string Filter { get; set; }
            [DataMember(Order = 3)] public string Missing { get; set; }
            [DataMember(Order = 4)] public List<string> Labels { get; set; }
            [DataMember(Order = 5)] public List<int> None { get; set; }
        }

        private sealed class Client : WebServiceClientBase
        {
            public Client() : base("query", new Uri("http://localhost:9/")) { }
            protected override bool TraceInfo => false;
            protected override RequestId TraceRequest() => null;
            public string Query(object graph) => SerializeToQuery(graph);
        }

        [Fact]
        public void RequestBecomesEncodedPairs()
        {
            var search = new Search { Top = 10, Filter = "name eq 'x&y'", Labels = new List<string> { "a b", "c" }, None = new List<int>() };
            Assert.Equal("%24top=10&%24filter=name+eq+%27x%26y%27&Labels=a+b&Labels=c", new Client().Query(search));
        }
    }
}
