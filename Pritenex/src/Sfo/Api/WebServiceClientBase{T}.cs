using System;
using System.Diagnostics;
using System.Threading;

namespace Sfo.Api
{
    /// <summary>
    /// HTTP service client implementation with basic request tracing using class name.
    /// </summary>
    public abstract class WebServiceClientBase<T> : WebServiceClientBase where T : WebServiceClientBase<T>
    {
        /// <summary>
        /// Ids keep only the low 16 bits, so they run 1 to 65535 and then wrap, e.g. 65537 &amp;
        /// 0xFFFF = 1. Masking also keeps the id non-negative after the int counter overflows.
        /// </summary>
        private const int RequestIdMask = 0xFFFF;
        private static TraceSource _trace;
        private static int _reqId;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Client name.</param>
        /// <param name="uri">Service uri.</param>
        /// <param name="path">URI subpath for service.</param>
        protected WebServiceClientBase(string name, Uri uri, string path = null) : base(name, uri, path)
        {
        }

        /// <summary>
        /// Enable tracing.
        /// </summary>
        protected override bool TraceInfo
        {
            // Tracing of bodies and errors is on only when this type's switch allows Information
            // events.
            get { return _trace.Switch.ShouldTrace(TraceEventType.Information); }
        }

        /// <summary>
        /// Create request id for tracing.
        /// </summary>
        /// <returns>Request id.</returns>
        protected override RequestId TraceRequest()
        {
            // The counter is static per closed generic type, so each client type numbers its
            // requests separately, shared across its instances.
            int id = RequestIdMask & Interlocked.Increment(ref _reqId);
            return new RequestId(_trace, this.Name, id);
        }

        static WebServiceClientBase()
        {
            // Each client type gets its own source named by its full type name. That name is the
            // key for configuring its listeners and switch.
            _trace = new TraceSource(typeof(T).FullName);
            _reqId = 0;
        }
    }
}
