using System;
using System.Runtime.InteropServices;

namespace Pritenex.Softphone.Internal
{
    /// <summary>
    /// The wrapper's native-side object, kept in unmanaged memory: the engine's softphone and the
    /// handler that the engine reports to. The handler is reached through a GCHandle, stored
    /// pointer-sized so that it fits in a 64-bit process.
    /// </summary>
    internal struct SoftphoneImpl
    {
        private IntPtr _handler;

        /// <summary>
        /// The engine's softphone, set by tok_CreateSoftphone and cleared by tok_DestroySoftphone.
        /// </summary>
        public IntPtr Softphone;

        public void Init(ISoftphoneHandler handler)
        {
            _handler = GCHandle.ToIntPtr(GCHandle.Alloc(handler));
            Softphone = IntPtr.Zero;
        }

        /// <summary>
        /// Valid until Dispose frees the handle.
        /// </summary>
        public ISoftphoneHandler Handler
        {
            get { return (ISoftphoneHandler)GCHandle.FromIntPtr(_handler).Target; }
        }

        public void Dispose()
        {
            // The slot is cleared after the handle is freed, so a second Dispose does nothing.
            if (_handler != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(_handler).Free();
                _handler = IntPtr.Zero;
            }
        }
    }
}
