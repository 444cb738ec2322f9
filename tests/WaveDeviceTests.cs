/*
 * Lists and loads wave input and output devices from a device file that the constructor writes and
 * publishes through WINMM_DEVICES with libc setenv. xUnit creates a fresh instance for each test,
 * so each test writes its own file and deletes it in Dispose. Each line gives a card-device pair,
 * names, and playback and capture counts. Which counts a line carries decides whether it appears
 * among output devices, input devices or both.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WaveDevicesLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wave devices listed through the winmm stand-in, from a device file the test writes.
    /// </summary>
    public class WaveDeviceTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which the constructor then fills.
        /// </summary>
        private readonly string _devices = Path.GetTempFileName();

        // The stand-in reads the process's native environment, which Environment does not write.
        [DllImport("libc", CharSet = CharSet.Ansi)]
        private static extern int setenv(string name, string value, int overwrite);

        public WaveDeviceTests()
        {
            File.WriteAllLines(_devices, new[]
            {
                "00-00: ALC892 Analog : ALC892 Analog : playback 1 : capture 1",
                "00-01: ALC892 Digital : ALC892 Digital : playback 1",
                "01-00: USB Mic : USB Audio : capture 1",
            });
            setenv("WINMM_DEVICES", _devices, 1);
        }

        public void Dispose()
        {
            File.Delete(_devices);
        }

        [Fact]
        public void DevicesAreListedAndLoaded()
        {
            // Two lines carry playback and two carry capture, so each count is 2. Index 1 is the
            // second device of each kind: USB Mic for input and ALC892 Digital for output.
            Assert.Equal((2, 2), (WaveInDevice.GetCount(), WaveOutDevice.GetCount()));

            var input = new WaveInDevice();
            Assert.True(input.Load(1));
            // The endpoint comes from the line's card and device numbers, so 01-00 gives hw:1,0.
            Assert.Equal(("USB Mic", "hw:1,0", 1), (input.ProductName, input.EndpointId, input.DeviceId));
            Assert.Equal((2, (ushort)1, (ushort)0), (input.Channels, input.ManufacturerId, input.ProductId));
            Assert.Equal(new Version(5, 1), input.DriverVersion);
            Assert.Equal(0xCCCCu, input.Formats);

            var output = new WaveOutDevice();
            Assert.True(output.Load(1));
            Assert.Equal(("ALC892 Digital", "hw:0,1"), (output.ProductName, output.EndpointId));
            Assert.Equal(0x2Cu, output.Support);
        }

        [Fact]
        public void LoadingAMissingDeviceResetsTheDevice()
        {
            var output = new WaveOutDevice();
            Assert.True(output.Load(0));
            // Index 2 is past both output devices, so Load returns false and the fields reset to
            // -1, null and 0. An input index of -1 is refused as well.
            Assert.False(output.Load(2));
            Assert.Equal((-1, null, null, 0u), (output.DeviceId, output.ProductName, output.EndpointId, output.Support));
            Assert.Null(output.DriverVersion);
            Assert.False(new WaveInDevice().Load(-1));
        }
    }
}
