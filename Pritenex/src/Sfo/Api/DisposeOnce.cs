using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Sfo.Api
{
    /// <summary>
    /// Base for resource management following the singular resource 
    /// disposal/close pattern. This pattern enforces a specific separation of
    /// domain and reduced domain when freeing resources.
    /// </summary>
    public abstract class DisposeOnce : IDisposable
    {
        #region Constants

        /// <summary>
        /// _disposed stays Active until the first Close, Dispose or finalizer call, then holds
        /// Disposed for the rest of the object's life.
        /// </summary>
        private const int Disposed = 1;
        private const int Active = 0;

        #endregion

        #region Fields

        private int _disposed;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DisposeOnce()
        {
            _disposed = Active;
        }

        /// <summary>
        /// Deconstructor.
        /// </summary>
        ~DisposeOnce()
        {
            // Finalizer path passes false, so FreeResources must not touch managed objects, which
            // may already be finalized.
            this.MaybeFreeResources(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get state.
        /// </summary>
        public bool IsDisposed
        {
            get { return _disposed == Disposed; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Close resource.
        /// </summary>
        public void Close()
        {
            this.MaybeFreeResources(true);
            // Resources are already freed at this point, so the finalizer would only repeat a
            // no-op. Suppressing it keeps the object off the finalization queue.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Derived class resource release.
        /// </summary>
        /// <param name="disposing">true on deterministic disposing; 
        /// false when called from garbage collector.</param>
        protected virtual void FreeResources(bool disposing)
        {
        }

        /// <summary>
        /// Validate state is not disposed.
        /// </summary>
        protected void ValidateNotDisposed()
        {
            if (!this.IsDisposed)
                return;

            var typeName = this.GetType().ToGenericString();
            // Frame 1 is the method that called ValidateNotDisposed. Example message: "Called
            // method Void Send(Int32 count) on disposed MyClient."
            var caller = new StackFrame(1).GetMethod();
            var sb = new StringBuilder();
            sb.Append("Called method ");
            caller.AppendGenericString(sb);
            sb.Append(" on disposed ");
            sb.Append(typeName);
            sb.Append(".");
            throw new ObjectDisposedException(typeName, sb.ToString());
        }

        /// <summary>
        /// Free resource.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="resource">Resource instance.</param>
        /// <param name="disposing">true on deterministic disposing; 
        /// false when called from garbage collector.</param>
        protected void FreeResource<T>(ref T resource, bool disposing) where T : class
        {
            this.FreeResource(ref resource, disposing, true);
        }

        /// <summary>
        /// Free resource.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="resource">Resource instance.</param>
        /// <param name="disposing">true on deterministic disposing; 
        /// false when called from garbage collector.</param>
        /// <param name="owner">true when releasing owned resource; 
        /// false to leave resource open.</param>
        protected void FreeResource<T>(ref T resource, bool disposing, bool owner) where T : class
        {
            // Exchange clears the field before anything else, so a second or concurrent call sees
            // null and disposes nothing. Disposal happens only on the deterministic path and only
            // for owned resources. With owner false the field is just cleared.
            var disposable = Interlocked.Exchange<T>(ref resource, null) as IDisposable;
            if ((disposable != null) && disposing && owner)
                disposable.Dispose();
        }

        /// <summary>
        /// Release resource reference.
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <param name="resource">Resource instance.</param>
        /// <param name="disposing">true on deterministic disposing; 
        /// false when called from garbage collector.</param>
        protected void ReleaseResource<T>(ref T resource, bool disposing) where T : RefDisposable
        {
            // Same clearing rule as FreeResource. The reference is given back only when disposing,
            // so the finalizer never changes another object's count.
            var released = Interlocked.Exchange<T>(ref resource, null);
            if ((released != null) && disposing)
                released.Release();
        }

        private void MaybeFreeResources(bool disposing)
        {
            // Only the call that flips Active to Disposed runs FreeResources. It therefore runs at
            // most once across Close, Dispose and the finalizer, from any thread.
            if (Interlocked.Exchange(ref _disposed, Disposed) == Active)
                this.FreeResources(disposing);
        }

        #endregion

        #region System.IDisposable

        /// <summary>
        /// Explicit member, reachable through IDisposable or a using block. Close is the public
        /// entry and does the same work.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
