/*
 * Binds the device base to winmm's input API: it reads an input device's caps and sends driver
 * messages to an input device by index. Load on the base class drives these overrides in order,
 * caps first and then the two endpoint messages.
 */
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

        public static int GetCount()
        {
            // The unsigned count is cast to int to match the int device IDs that Load takes.
            return (int)NativeMethods.waveInGetNumDevs();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool GetDevCaps(int deviceId)
        {
            tagWAVEINCAPSW caps;
            // The caps struct lives on the stack and winmm fills it; SetInCaps copies it out
            // before the method returns.
            uint result = NativeMethods.waveInGetDevCapsW((uint)deviceId, &caps, (uint)sizeof(tagWAVEINCAPSW));
            // Keeps this object reachable until the native call has returned.
            GC.KeepAlive(this);
            if (result != 0)
            {
                return false;
            }

            SetInCaps(&caps);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionSize(int deviceId, uint msg, uint* size)
        {
            // The size pointer is passed as a pointer-sized message parameter.
            uint result = NativeMethods.waveInMessage((HWAVEIN__*)deviceId, msg, (nuint)size, 0);
            GC.KeepAlive(this);
            // Success only for a zero status; any error code gives false, and GetEndpointId then
            // returns null.
            return result == 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionString(int deviceId, uint msg, char* buffer, uint size)
        {
            // The buffer address is pointer-sized, like the size pointer above.
            uint result = NativeMethods.waveInMessage((HWAVEIN__*)deviceId, msg, (nuint)buffer, size);
            GC.KeepAlive(this);
            // A false result here makes GetEndpointId free its buffer and leave the endpoint ID
            // null.
            return result == 0;
        }

        #endregion
    }
}
