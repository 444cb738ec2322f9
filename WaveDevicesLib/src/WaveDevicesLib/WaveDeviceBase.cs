/*
 * Holds the identity and capabilities of one waveform audio device and fills them in two steps.
 * Load calls the subclass's GetDevCaps, which reads the device's caps struct and copies it into
 * the shared fields through SetInCaps or SetOutCaps, then asks the driver for the endpoint ID
 * through the two abstract message functions. Subclasses supply only the winmm calls for input or
 * output, while this class owns every shared field and the reset logic. A failed Load, like Reset,
 * clears subclass state through ClearDevCaps before returning the base fields to their empty
 * state, so a device that cannot be read keeps no values from an earlier Load.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace WaveDevicesLib
{
    [DefaultProperty("ProductName")]
    public abstract partial class WaveDeviceBase
    {
        #region Constants

        /// <summary>
        /// Driver message codes: the Size code makes the driver fill a uint with the endpoint ID's
        /// size, and the other makes it copy the ID into a buffer of that size.
        /// </summary>
        private const uint QueryFunctionInstanceId = 2065u;
        private const uint QueryFunctionInstanceIdSize = 2066u;

        #endregion
        #region Fields

        /// <summary>
        /// -1 marks an object with no loaded device; Load stores the real index only after the caps
        /// read succeeds.
        /// </summary>
        private int _deviceId = -1;
        private ushort _manufacturerId = 0;
        private ushort _productId = 0;
        private Version? _driverVersion = null;
        private String? _productName = null;
        private uint _formats = 0;
        private ushort _channels = 0;
        private String? _endpointId = null;

        #endregion
        #region Procedures

        /// <summary>
        /// Overrides read the caps for deviceId, store them through SetInCaps or SetOutCaps, and
        /// return false on a nonzero winmm status without storing anything.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract bool GetDevCaps(int deviceId);

        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract unsafe bool MessageFunctionSize(int deviceId, uint msg, uint* size);

        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract unsafe bool MessageFunctionString(int deviceId, uint msg, char* buffer, uint size);

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool MessageEndpointIdSize(int deviceId, uint* size)
        {
            return MessageFunctionSize(deviceId, QueryFunctionInstanceIdSize, size);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool MessageEndpointId(int deviceId, char* buffer, uint size)
        {
            return MessageFunctionString(deviceId, QueryFunctionInstanceId, buffer, size);
        }

        /// <summary>
        /// Hook for subclass fields that the base does not know about; it runs before ResetPriv,
        /// both in Reset and when Load fails.
        /// </summary>
        protected virtual void ClearDevCaps()
        {
        }

        protected unsafe String? GetString(char* value)
        {
            // A null pointer gives null instead of an empty string; otherwise the characters are
            // read up to the first null terminator.
            if (value == null)
            {
                return null;
            }

            return new String(value);
        }

        /// <summary>
        /// High-order byte is major and low-order byte is minor, e.g. 0x0501 gives version 5.1.
        /// </summary>
        protected Version GetVersion(uint value)
        {
            // Only the low 16 bits count: 0x00020104 gives (0x20104 >> 8) & 0xFF = 1 and 0x04 = 4,
            // so version 1.4.
            return new Version((int)((value >> 8) & 0xFF), (int)(value & 0xFF));
        }

        /// <summary>
        /// Asks the driver for the endpoint ID's size, reads it into a buffer of that size, and
        /// gives null when a step fails.
        /// </summary>
        private unsafe String? GetEndpointId(int deviceId)
        {
            uint size = 0;
            // A reported size of zero counts as failure, so no zero-byte block is allocated and
            // the ID stays null.
            if (!MessageEndpointIdSize(deviceId, &size) || size == 0)
            {
                return null;
            }

            // The driver's size goes to malloc unchanged as a byte count, and the same value is
            // then passed to the driver as the buffer size.
            char* buffer = (char*)NativeMethods.malloc(size);
            if (buffer == null)
            {
                return null;
            }

            try
            {
                return MessageEndpointId(deviceId, buffer, size) ? GetString(buffer) : null;
            }
            finally
            {
                // Runs on both the success path and the failed-message path; GetString has already
                // copied the characters into a managed string, so the buffer is no longer needed.
                NativeMethods.free(buffer);
            }
        }

        /// <summary>
        /// Returns only the base fields to the empty state; subclass fields are cleared separately
        /// through ClearDevCaps.
        /// </summary>
        private void ResetPriv()
        {
            _deviceId = -1;
            _manufacturerId = 0;
            _productId = 0;
            _driverVersion = null;
            _productName = null;
            _formats = 0;
            _channels = 0;
            _endpointId = null;
        }

        /// <summary>
        /// Overwrites every caps field, so a second successful Load replaces the previous device's
        /// values instead of mixing them.
        /// </summary>
        protected unsafe void SetInCaps(tagWAVEINCAPSW* caps)
        {
            _manufacturerId = caps->wMid;
            _productId = caps->wPid;
            _driverVersion = GetVersion(caps->vDriverVersion);
            _productName = GetString(caps->szPname);
            _formats = caps->dwFormats;
            _channels = caps->wChannels;
        }

        protected unsafe void SetOutCaps(tagWAVEOUTCAPSW* caps)
        {
            _manufacturerId = caps->wMid;
            _productId = caps->wPid;
            _driverVersion = GetVersion(caps->vDriverVersion);
            _productName = GetString(caps->szPname);
            _formats = caps->dwFormats;
            _channels = caps->wChannels;
        }

        #endregion
        #region Properties

        /// <summary>
        /// ReadOnly only tells designers such as a property grid not to offer editing; the setter
        /// can still be called from code.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Device ID")]
        [Description("Device ID.")]
        [Category("Device")]
        public int DeviceId
        { 
            get => _deviceId;
            set => _deviceId = value;
        }

        [DisplayName("Manufacturer ID")]
        [Description("Manufacturer identifier.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public ushort ManufacturerId 
        { 
            get => _manufacturerId;
            set => _manufacturerId = value;
        }

        [DisplayName("Product ID")]
        [Description("Product identifier.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public ushort ProductId 
        {
            get => _productId;
            set => _productId = value;
        }

        [DisplayName("Driver Version")]
        [Description("Device driver version number.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public Version? DriverVersion 
        { 
            get => _driverVersion;
            set => _driverVersion = value;
        }

        [DisplayName("Product Name")]
        [Description("Product name.")]
        [Category("Device")]
        [ReadOnly(true)]
        public string? ProductName 
        {
            get => _productName;
            set => _productName = value;
        }

        [Description("Bit flag of the supported standard formats.")]
        [Category("Properties")]
        [ReadOnly(true)]
        public uint Formats 
        { 
            get => _formats;
            set => _formats = value;
        }

        [Description("Number of channels. (1 = mono. 2 = stereo.)")]
        [Category("Properties")]
        [ReadOnly(true)]
        public ushort Channels 
        {
            get => _channels;
            set => _channels = value;
        }

        [DisplayName("Endpoint ID")]
        [Description("Audio endpoint device ID.")]
        [Category("Core Audio")]
        [ReadOnly(true)]
        public string? EndpointId 
        { 
            get => _endpointId;
            set => _endpointId = value;
        }

        #endregion
        #region Public
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Load(int deviceId)
        {
            // On failure, subclass state is cleared first and then the base fields, which also
            // sets DeviceId back to -1.
            if (!GetDevCaps(deviceId))
            {
                ClearDevCaps();
                ResetPriv();
                return false;
            }

            // The endpoint ID may come back null even though the caps were read; Load still
            // returns true in that case.
            _endpointId = GetEndpointId(deviceId);
            _deviceId = deviceId;
            return true;
        }

        public void Reset()
        {
            ClearDevCaps();
            ResetPriv();
        }

        public override String? ToString()
        {
            // Null before a successful Load, after a failed one, and after Reset.
            return _productName;
        }

        #endregion
        #region Constructors

        protected WaveDeviceBase()
        {
            // Sets the base fields as Reset would; ClearDevCaps is not called here, so subclass
            // fields start from their own initializers.
            ResetPriv();
        }

        #endregion
    }
}
