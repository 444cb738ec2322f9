using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace WaveDevicesLib
{
    [DefaultProperty("ProductName")]
    public partial class WaveOutDevice : WaveDeviceBase
    {
        #region Fields

        private uint _support = 0;

        #endregion
        #region Procedures

        public static int GetCount()
        {
            return (int)Module1.waveOutGetNumDevs();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionSize(int deviceId, uint msg, uint* size)
        {
            // The size pointer is narrowed to a 32-bit message parameter, so this relies on a
            // 32-bit process.
            uint result = Module1.waveOutMessage((HWAVEOUT__*)deviceId, msg, (uint)size, 0);
            GC.KeepAlive(this);
            return result == 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool MessageFunctionString(int deviceId, uint msg, char* buffer, uint size)
        {
            // The buffer address goes as the first parameter and its byte size as the second.
            uint result = Module1.waveOutMessage((HWAVEOUT__*)deviceId, msg, (uint)buffer, size);
            GC.KeepAlive(this);
            return result == 0;
        }

        /// <summary>
        /// Clears the output-only Support flags when Load fails or Reset runs, before the base
        /// fields are cleared.
        /// </summary>
        protected override void ClearDevCaps() 
        {
            _support = 0;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Describes output-only features, so it lives here rather than in the shared base.
        /// </summary>
        [Description("Bit flag of the supported functionality.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public uint Support 
        { 
            get => _support;
            set => _support = value;
        }

        #endregion
    }
}
