/*
 * Binds the device base to winmm's output API, in the same way the input class does for capture
 * devices. Besides the shared caps fields, it keeps the output-only Support flags, which are set
 * in GetDevCaps and cleared in ClearDevCaps. Those two methods are the only ones that write
 * Support, apart from its public setter.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace WaveDevicesLib
{
    [DefaultProperty("ProductName")]
    public partial class WaveOutDevice : WaveDeviceBase
    {
        #region Fields

        /// <summary>
        /// Output-only flags copied from dwSupport; zero whenever no device is loaded.
        /// </summary>
        private uint _support = 0;

        #endregion
        #region Procedures

        public static int GetCount()
        {
            // Count of output devices; like the input count, it bounds the valid device indexes
            // from zero up to the count minus one.
            return (int)NativeMethods.waveOutGetNumDevs();
        }

        /// <summary>
        /// Reads the caps, and keeps the output-only Support flags with them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool GetDevCaps(int deviceId)
        {
            tagWAVEOUTCAPSW caps;
            // On a nonzero status nothing is stored, and Load then resets both the base fields and
            // Support.
            uint result = NativeMethods.waveOutGetDevCapsW((uint)deviceId, &caps, (uint)sizeof(tagWAVEOUTCAPSW));
            GC.KeepAlive(this);
            if (result != 0)
            {
                return false;
            }

            SetOutCaps(&caps);
            // Copied after SetOutCaps from the same stack struct, so Support always comes from the
            // same caps read as the shared fields.
            _support = caps.dwSupport;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionSize(int deviceId, uint msg, uint* size)
        {
            // The size pointer goes as a pointer-sized message parameter.
            uint result = NativeMethods.waveOutMessage((HWAVEOUT__*)deviceId, msg, (nuint)size, 0);
            GC.KeepAlive(this);
            return result == 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionString(int deviceId, uint msg, char* buffer, uint size)
        {
            // The buffer address goes as a pointer-sized parameter, and size tells the driver how
            // much room the buffer has.
            uint result = NativeMethods.waveOutMessage((HWAVEOUT__*)deviceId, msg, (nuint)buffer, size);
            GC.KeepAlive(this);
            return result == 0;
        }

        protected override void ClearDevCaps() 
        {
            // Runs before the base fields are reset, both in Reset and in a failed Load, so
            // Support never outlives the caps it came with.
            _support = 0;
        }

        #endregion
        #region Properties

        [Description("Bit flag of the supported functionality.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public uint Support 
        { 
            // ReadOnly here again affects only designers; code can still set Support directly.
            get => _support;
            set => _support = value;
        }

        #endregion
    }
}
