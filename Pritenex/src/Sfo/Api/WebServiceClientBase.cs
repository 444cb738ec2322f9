using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Sfo.Api.DataContracts;

namespace Sfo.Api
{
    /// <summary>
    /// Base class for HTTP web service client implementation.
    /// </summary>
    public abstract class WebServiceClientBase : DisposeOnce
    {
        private const string NullContent = "null";
        private const string TraceRequestBodyFormat = "{0} Request. Method: {1} URI: {2} Body: {3}";
        private const string TraceRequestQueryFormat = "{0} Request. Method: {1} URI: {2}";
        private const string TraceResponseFormat = "{0} Response. Body: {1}";
        private const string TraceErrorResponseFormat = "{0} Error Response. HTTP Response Code: {1} - {2}";
        private const string TraceRetryFormat = "{0} Retrying Request. Method: {1} URI: {2}";
        private const string PropertiesRequestIdKey = "TraceRequestId";
        private const int DefaultHttpClientTimeoutSeconds = 100;
        /// <summary>
        /// Shared "application/json; charset=utf-8" value, used both as the Accept header and as
        /// the request Content-Type.
        /// </summary>
        private static readonly MediaTypeWithQualityHeaderValue ContentType;
        /// <summary>
        /// Shared handler set through SetHandler. Clients built while it is set all use it and do
        /// not dispose it.
        /// </summary>
        private static HttpMessageHandler _handler;
        private Uri _uri;
        private HttpClient _client;

        /// <summary>
        /// Request id.
        /// </summary>
        protected class RequestId
        {
            private TraceSource _trace;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="trace">Trace source</param>
            /// <param name="name">Client Name.</param>
            /// <param name="reqId">Request id.</param>
            /// <exception cref="ArgumentNullException" />
            public RequestId(TraceSource trace, string name, int reqId)
            {
                if (trace == null)
                    throw new ArgumentNullException("trace");

                _trace = trace;
                this.Name = name;
                this.Id = reqId;
            }

            /// <summary>
            /// Client Name.
            /// </summary>
            public string Name
            {
                get;
                private set;
            }

            /// <summary>
            /// Request id.
            /// </summary>
            public int Id
            {
                get;
                private set;
            }

            /// <summary>
            /// Write tracing data for this request.
            /// </summary>
            /// <param name="eventType">Trace event.</param>
            /// <param name="message">Message.</param>
            public void Trace(TraceEventType eventType, string message)
            {
                _trace.TraceEvent(eventType, this.Id, message);
            }

            /// <summary>
            /// Write tracing data for this request.
            /// </summary>
            /// <param name="eventType">Trace event.</param>
            /// <param name="format">String format specification.</param>
            /// <param name="args">String format arguments.</param>
            public void Trace(TraceEventType eventType, string format, params object[] args)
            {
                _trace.TraceEvent(eventType, this.Id, format, args);
            }
        }

        /// <summary>
        /// Retry handler.
        /// </summary>
        private class RetryHandler : DelegatingHandler
        {
            private const int MaxRetries = 1;

            public RetryHandler(HttpMessageHandler handler) : base(handler) { }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                int retry = 0;
                while (true)
                {
                    try
                    {
                        // Callers block on Result. Not resuming on the caller's context keeps the
                        // continuation from waiting on the blocked thread.
                        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Retries only when the first WebException in the chain reports a
                        // kept-alive connection failure. Anything else, or a second failure, is
                        // rethrown with its stack intact.
                        if (retry < MaxRetries && IsRetryError(ex))
                        {
                            object reqId = null;
                            // The retry is traced only when the request carries a RequestId.
                            // Requests without one are still retried, just silently.
                            if (request.Properties.TryGetValue(PropertiesRequestIdKey, out reqId))
                            {
                                var trace = reqId as RequestId;
                                if (trace != null)
                                {
                                    trace.Trace(TraceEventType.Information, TraceRetryFormat, trace.Name, request.Method, request.RequestUri);
                                }
                            }
                        }
                        else throw;
                    }
                    // Reached only after a retryable failure. The loop resends the same request
                    // message.
                    ++retry;
                }
            }
        }

        static WebServiceClientBase()
        {
            ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            ContentType.CharSet = "utf-8";
        }
        
        /// <summary>
        /// Create client for a service manager.
        /// </summary>
        /// <param name="name">Service manager unique name.</param>
        /// <param name="uri">Service manager URI.</param>
        /// <param name="path">URI subpath for service.</param>
        /// <exception cref="ArgumentNullException" />
        protected WebServiceClientBase(string name, Uri uri, string path = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (uri == null)
                throw new ArgumentNullException("uri");

            _uri = string.IsNullOrEmpty(path) ? uri : new Uri(uri, path);
            var handler = _handler;
            if (handler != null)
            {
                // The shared handler is passed with disposeHandler false, so disposing one client
                // leaves it for the others.
                _client = new HttpClient(handler, false);
            }
            else
            {
                // With no shared handler, each client gets its own retrying handler and disposes
                // it with itself.
                handler = new RetryHandler(new HttpClientHandler());
                _client = new HttpClient(handler, true);
            }
            _client.BaseAddress = _uri;
            // Bodies are sent at once, without waiting for a 100-continue reply.
            _client.DefaultRequestHeaders.ExpectContinue = false;
            _client.DefaultRequestHeaders.Accept.Add(ContentType);
            // RequestTimeoutSeconds is virtual and read inside the base constructor. An override
            // runs before the derived constructor body, so it must not depend on derived fields.
            _client.Timeout = TimeSpan.FromSeconds(this.RequestTimeoutSeconds);
            this.Name = name;
        }

        /// <summary>
        /// Check whether a web error allows the request to be retried.
        /// </summary>
        /// <param name="wex">Web error.</param>
        /// <returns>true when the kept-alive connection failed.</returns>
        public static bool IsRetryError(WebException wex)
        {
            return wex != null && wex.Status == WebExceptionStatus.KeepAliveFailure;
        }

        /// <summary>
        /// Check whether an error allows the request to be retried.
        /// </summary>
        /// <param name="ex">Error, checked with its inner errors.</param>
        /// <returns>true when the first web error found allows a retry.</returns>
        public static bool IsRetryError(Exception ex)
        {
            // Walks inner exceptions, e.g. an HttpRequestException wrapping a WebException. The
            // first WebException found decides, even if a deeper one would match.
            while (ex != null)
            {
                var wex = ex as WebException;
                if (wex != null)
                    return IsRetryError(wex);
                ex = ex.InnerException;
            }
            return false;
        }

        /// <summary>
        /// Set shared message handler for new clients.
        /// </summary>
        /// <param name="handler">Handler, or null to use a handler per client.</param>
        internal static void SetHandler(HttpMessageHandler handler = null)
        {
            // The previous shared handler is disposed here. Clients created while it was set must
            // not send requests after this call.
            if (_handler != null)
                _handler.Dispose();

            // The given handler is wrapped for retries. The wrapper disposes it when the wrapper
            // itself is disposed.
            _handler = handler == null ? null : new RetryHandler(handler);
        }

        /// <summary>
        /// Enable tracing.
        /// </summary>
        protected abstract bool TraceInfo { get; }

        /// <summary>
        /// Create request id for tracing.
        /// </summary>
        /// <returns>Request id.</returns>
        protected abstract RequestId TraceRequest();

        #region Properties


        /// <summary>
        /// Client name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Get request headers.
        /// </summary>
        protected HttpRequestHeaders DefaultRequestHeaders
        {
            // These headers are per client and apply to every request it sends.
            get { return _client.DefaultRequestHeaders; }
        }

        /// <summary>
        /// Seconds before HTTP timeout.
        /// </summary>
        protected virtual int RequestTimeoutSeconds
        {
            get { return DefaultHttpClientTimeoutSeconds; }
        }
        #endregion

        #region Methods

        #region Protected

        /// <summary>
        /// Send Http request and return deserialized response.
        /// </summary>
        /// <typeparam name="T">Response object type.</typeparam>
        /// <param name="method">Http method.</param>
        /// <param name="path">Relative or absolute path.</param>
        /// <param name="request">Request object, sent as body or query.</param>
        /// <param name="reqId">Request id for tracing or null.</param>
        /// <returns>Response object.</returns>
        /// <exception cref="ArgumentNullException" />
        protected T RequestMethod<T>(HttpMethod method, string path, object request, RequestId reqId = null)
        {
            // Each call without a reqId takes a new trace id.
            reqId = reqId ?? this.TraceRequest();

            Uri uri = GetRequestUri(method, path, request);
            // POST and PUT carry the request object in the body; other methods carry it in the
            // query, so URI and content are built from the same rule.
            HttpContent content = GetRequestContent(method, request);
            // Disposing the response releases the connection. The body has already been read by
            // then, as required by ResponseHeadersRead.
            using (var response = RunRequest(reqId, method, uri, content))
            {
                return this.HandleResponse<T>(reqId, response);
            }
        }

        /// <summary>
        /// Send Http request.
        /// </summary>
        /// <param name="method">Http method.</param>
        /// <param name="path">Relative or absolute path.</param>
        /// <param name="request">Request object, sent as body or query.</param>
        /// <param name="reqId">Request id for tracing or null.</param>
        /// <exception cref="ArgumentNullException" />
        protected void RequestMethod(HttpMethod method, string path, object request, RequestId reqId = null)
        {
            reqId = reqId ?? this.TraceRequest();

            Uri uri = GetRequestUri(method, path, request);
            HttpContent content = GetRequestContent(method, request);
            using (var response = RunRequest(reqId, method, uri, content))
            {
                HandleResponse(reqId, response);
            }
        }

        /// <summary>
        /// Send Http request and return deserialized response.
        /// </summary>
        /// <typeparam name="T">Response object type.</typeparam>
        /// <param name="method">Http method.</param>
        /// <param name="path">Relative path.</param>
        /// <param name="query">Url query arguments.</param>
        /// <param name="content">Request content.</param>
        /// <param name="reqId">Request id for tracing or null.</param>
        /// <returns>Response object.</returns>
        /// <exception cref="ArgumentNullException" />
        protected T RequestMethod<T>(HttpMethod method, string path, NameValueCollection query, HttpContent content, RequestId reqId = null)
        {
            reqId = reqId ?? this.TraceRequest();

            Uri uri = GetRequestUri(path, query);
            using (var response = RunRequest(reqId, method, uri, content))
            {
                return this.HandleResponse<T>(reqId, response);
            }
        }

        /// <summary>
        /// Send Http request and return raw response content.
        /// </summary>
        /// <param name="method">Http method.</param>
        /// <param name="path">Relative path.</param>
        /// <param name="query">Url query arguments.</param>
        /// <param name="content">Request content.</param>
        /// <param name="reqId">Request id for tracing or null.</param>
        /// <returns>Response content.</returns>
        /// <exception cref="ArgumentNullException" />
        protected byte[] RequestMethodRaw(HttpMethod method, string path, NameValueCollection query, HttpContent content, RequestId reqId = null)
        {
            reqId = reqId ?? this.TraceRequest();

            Uri uri = GetRequestUri(path, query);
            using (var response = RunRequest(reqId, method, uri, content))
            {
                return HandleResponseRaw(reqId, response);
            }
        }

        /// <summary>
        /// Send Http request.
        /// </summary>
        /// <param name="method">Http method.</param>
        /// <param name="path">Relative path.</param>
        /// <param name="query">Url query arguments.</param>
        /// <param name="content">Request content.</param>
        /// <param name="reqId">Request id for tracing or null.</param>
        /// <exception cref="ArgumentNullException" />
        protected void RequestMethod(HttpMethod method, string path, NameValueCollection query, HttpContent content, RequestId reqId = null)
        {
            reqId = reqId ?? this.TraceRequest();

            Uri uri = GetRequestUri(path, query);
            using (var response = RunRequest(reqId, method, uri, content))
            {
                HandleResponse(reqId, response);
            }
        }

        /// <summary>
        /// Serialize to UTF8 encoded JSON text.
        /// </summary>
        /// <param name="graph">Object to serialize.</param>
        /// <returns>Serialized bytes.</returns>
        private byte[] Serialize(object graph)
        {
            if (graph == null)
                return new byte[0];

            using (var stream = new MemoryStream())
            {
                var serializer = GetSerializer(graph.GetType());
                serializer.WriteObject(stream, graph);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize from JSON encoded text.
        /// </summary>
        /// <typeparam name="T">Response object type.</typeparam>
        /// <param name="data">UTF8 encoded text.</param>
        /// <returns>Response object.</returns>
        protected T Deserialize<T>(byte[] data)
        {
            // No data or an empty body (e.g. 204 No Content) maps to default(T); any other data
            // goes to the deserializer.
            if (data == null || data.Length == 0)
                return default(T);

            using (var stream = new MemoryStream(data))
            {
                var deserializer = GetDeserializer(typeof(T));
                return (T)deserializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Serialize object to a URL Query string.
        /// </summary>
        /// <param name="graph">Object to serialize.</param>
        /// <returns>URL string.</returns>
        protected string SerializeToQuery(object graph)
        {
            if (graph == null)
                return null;

            using (var writer = new QueryStringWriter())
            {
                var serializer = GetSerializer(graph.GetType());
                serializer.WriteObject(writer, graph);
                return writer.ToString();
            }
        }
        
        /// <summary>
        /// Get serializer.
        /// </summary>
        /// <param name="type">Request object type.</param>
        /// <returns>Serializer instance.</returns>
        protected virtual XmlObjectSerializer GetSerializer(Type type)
        {
            return JsonStringSerializer.GetSerializer(type);
        }

        /// <summary>
        /// Get deserializer.
        /// </summary>
        /// <param name="type">Response/deserialized object type.</param>
        /// <returns>Deserializer instance.</returns>
        protected virtual XmlObjectSerializer GetDeserializer(Type type)
        {
            return JsonStringSerializer.GetSerializer(type);
        }
        #endregion

        #region Implementation.

        /// <summary>
        /// Release connection.
        /// </summary>
        /// <param name="disposing">true on deterministic disposing; 
        /// false when called from garbage collector.</param>
        protected override void FreeResources(bool disposing)
        {
            // The client and any handler it owns are disposed only on the deterministic path. The
            // finalizer just drops the reference.
            this.FreeResource(ref _client, disposing);
            base.FreeResources(disposing);
        }

        /// <summary>
        /// Send request.
        /// </summary>
        /// <param name="method">Http method.</param>
        /// <param name="uri">Request URI.</param>
        /// <param name="content">Request content or null.</param>
        /// <param name="reqId">Request id for tracing.</param>
        /// <returns>Http response.</returns>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="HttpRequestException" />
        private HttpResponseMessage RunRequest(RequestId reqId, HttpMethod method, Uri uri, HttpContent content)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            
            if (reqId == null)
                throw new ArgumentNullException("reqId");

            try
            {
                // Blocks for the response. AggregateException is unwrapped so callers see the
                // underlying error, e.g. HttpRequestException, or TaskCanceledException on
                // timeout.
                return this.StartRequest(reqId, method, uri, content).Result;
            }
            catch (AggregateException ex)
            {
                throw ex.Flatten().GetBaseException();
            }
        }

        private Task<HttpResponseMessage> StartRequest(RequestId reqId, HttpMethod method, Uri uri, HttpContent content)
        {
            if (reqId == null)
                throw new ArgumentNullException("reqId");

            var request = new HttpRequestMessage(method, uri);
            // RetryHandler finds the RequestId under this key to trace retries.
            request.Properties[PropertiesRequestIdKey] = reqId;
            request.Content = content;

            // Workaround because internal services requires a Brand in each request.
            request.Headers.Add("X-Brand", "Line2-UP");

            // The trace includes the full request body text, read before sending.
            if (this.TraceInfo)
            {
                if (content != null)
                {
                    string messageBody = content.ReadAsStringAsync().Result;
                    reqId.Trace(TraceEventType.Information, TraceRequestBodyFormat, this.Name, method, uri, messageBody);
                }
                else
                {
                    reqId.Trace(TraceEventType.Information, TraceRequestQueryFormat, this.Name, method, uri);
                }
            }
            // Completes once headers arrive. The body stays on the connection until
            // HandleResponseRaw or HandleResponse reads it.
            return _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        }

        private T HandleResponse<T>(RequestId reqId, HttpResponseMessage response)
        {
            var data = HandleResponseRaw(reqId, response);
            return this.Deserialize<T>(data);
        }

        private byte[] HandleResponseRaw(RequestId reqId, HttpResponseMessage response)
        {
            if (reqId == null)
                throw new ArgumentNullException("reqId");

            CheckResponseMessage(reqId, response);

            // The whole body is read into memory. Data is null only when the response has no
            // content object.
            var data = response.Content == null ? null : response.Content.ReadAsByteArrayAsync().Result;
            if (this.TraceInfo)
            {
                // Missing content is traced as "null". The trace decodes the body as UTF-8
                // whatever its charset.
                string messageBody = data == null ? NullContent : Encoding.UTF8.GetString(data);
                reqId.Trace(TraceEventType.Information, TraceResponseFormat, this.Name, messageBody);
            }

            return data;
        }

        private void HandleResponse(RequestId reqId, HttpResponseMessage response)
        {
            if (reqId == null)
                throw new ArgumentNullException("reqId");

            CheckResponseMessage(reqId, response);

            if (this.TraceInfo)
            {
                // This overload reads the body only when tracing. Otherwise the body is discarded
                // when the caller disposes the response.
                string messageBody = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
                reqId.Trace(TraceEventType.Information, TraceResponseFormat, this.Name, messageBody);
            }
        }

        private Uri GetRequestUri(HttpMethod method, string path, object request)
        {
            Uri uri;
            try
            {
                // An absolute path is used as is and bypasses the base URI. Relative or unparsable
                // strings, including null, fall back to resolving against _uri; null gives _uri
                // itself.
                uri = new Uri(path);
                if (!uri.IsAbsoluteUri)
                    uri = GetRequestUri(path);
            }
            catch (Exception)
            {
                uri = GetRequestUri(path);
            }
            // POST and PUT carry the object in the body, so no query is added.
            if (method == HttpMethod.Post || method == HttpMethod.Put)
            {
                return uri;
            }
            if (request == null)
            {
                return uri;
            }
            var ub = new UriBuilder(uri);
            // The serialized object replaces any query already present in path.
            ub.Query = this.SerializeToQuery(request);
            return ub.Uri;
        }

        private Uri GetRequestUri(string path, NameValueCollection query = null)
        {
            // An empty or null path gives the base URI; otherwise the same relative resolution
            // applies as in the constructor.
            Uri uri = string.IsNullOrEmpty(path) ? _uri : new Uri(_uri, path);

            if (query == null)
                return uri;
            
            var ub = new UriBuilder(uri);
            // The encoded query replaces any query already present in path.
            ub.Query = this.GetQueryString(query);
            return ub.Uri;
        }

        private HttpContent GetRequestContent(HttpMethod method, object request)
        {
            HttpContent content = null;
            if (method == HttpMethod.Post || method == HttpMethod.Put)
            {
                if (request == null)
                {
                    // A missing body is sent as the literal JSON text "null" rather than an empty
                    // body.
                    content = new StringContent(NullContent);
                }
                else
                {
                    content = new ByteArrayContent(this.Serialize(request));
                }
                // Overwrites StringContent's default text/plain type so both branches declare JSON
                // with UTF-8.
                content.Headers.ContentType = ContentType;
            }
            return content;
        }

        private string GetQueryString(NameValueCollection query)
        {
            if (query == null)
                return null;

            // ParseQueryString gives a collection whose ToString URL-encodes. For example {a: "x
            // y", b: "1"} becomes "a=x+y&b=1", and repeated keys repeat, as in "a=1&a=2".
            var queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString.Add(query);
            return queryString.ToString();
        }

        private void CheckResponseMessage(RequestId reqId, HttpResponseMessage response)
        {
            if (reqId == null)
                throw new ArgumentNullException("reqId");
            if (response == null)
                throw new ArgumentNullException("response");
            // Any 2xx status passes. Otherwise the status is traced and thrown; the caller's using
            // block still disposes the response.
            if (response.IsSuccessStatusCode)
                return;

            if (this.TraceInfo)
            {
                reqId.Trace(TraceEventType.Information, TraceErrorResponseFormat, this.Name, (int)response.StatusCode, response.ReasonPhrase);
            }

            throw new WebServiceClientException(response);
        }
        #endregion
        #endregion
    }
}
