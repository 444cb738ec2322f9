/*
 * Copies a managed string into unmanaged global memory as null-terminated UTF-16 and exposes a raw
 * char pointer to it. The block is freed by Dispose, or by the finalizer if Dispose is never
 * called.
 */
using System;
using System.Runtime.InteropServices;

namespace Pritenex.Softphone.Internal
{
    internal class ScopedString : IDisposable
    {
        private IntPtr ptr;

        public ScopedString(string value)
        {
            // Marshal.StringToHGlobalUni returns IntPtr.Zero for a null string, so the pointer may
            // be null.
            this.ptr = Marshal.StringToHGlobalUni(value);
        }

        ~ScopedString()
        {
            this.Dispose(false);
        }

        private void ReleaseOnDispose()
        {
            this.FreeString();
        }

        private void ReleaseOnFinalize()
        {
            this.FreeString();
        }

        public unsafe char* ToPointer()
        {
            return (char*)ptr.ToPointer();
        }

        unsafe public static implicit operator char*(ScopedString value)
        {
            // The pointer is valid only until disposal; afterwards ptr is zero and a null pointer
            // is returned.
            return (char*)value.ptr.ToPointer();
        }

        void FreeString()
        {
            IntPtr p = this.ptr;
            // Zeroing ptr before freeing makes any later call a no-op, which prevents a double
            // free.
            ptr = IntPtr.Zero;
            if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseOnDispose();
            }
            else
            {
                this.ReleaseOnFinalize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The memory is already released, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
    }
}
