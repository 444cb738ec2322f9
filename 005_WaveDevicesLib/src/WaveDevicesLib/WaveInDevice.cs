using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace WaveDevicesLib
{
    [DefaultProperty("ProductName")]
    public partial class WaveInDevice : WaveDeviceBase
    {
        #region Constructors

        public WaveInDevice() : base()
        {
        }

        #endregion
        #region Procedures

        /// <summary>
        /// The unsigned device count is cast to int for use as a loop bound.
        /// </summary>
        public static int GetCount()
        {
            return (int)Module1.waveInGetNumDevs();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionSize(int deviceId, uint msg, uint* size)
        {
            // The size pointer is passed as a 32-bit message parameter, so this only holds for a
            // 32-bit process.
            uint result = Module1.waveInMessage((HWAVEIN__*)deviceId, msg, (uint)size, 0);
            // Keeps this instance reachable until the native call returns.
            GC.KeepAlive(this);
            return result == 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionString(int deviceId, uint msg, char* buffer, uint size)
        {
            // The buffer address is narrowed to 32 bits, like the size pointer above.
            uint result = Module1.waveInMessage((HWAVEIN__*)deviceId, msg, (uint)buffer, size);
            GC.KeepAlive(this);
            return result == 0;
        }

        #endregion
    }
}
