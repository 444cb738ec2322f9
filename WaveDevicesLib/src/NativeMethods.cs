/*
 * Declares the native functions the wave device classes call: the C runtime's malloc and free for
 * the unmanaged buffer that receives the endpoint ID, and winmm functions that count input and
 * output devices, read their capabilities and send driver messages. Every winmm function here
 * returns a status code, and callers treat only zero as success.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class NativeMethods
{
    /// <summary>
    /// Releases the block that GetEndpointId gets from malloc; both come from the same C runtime,
    /// so the block is freed by the allocator that made it.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "free", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* block);

    /// <summary>
    /// Takes a byte count and returns null when the allocation fails, a case GetEndpointId checks
    /// before using the pointer.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "malloc", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(uint size);

    /// <summary>
    /// The first argument may be a device index cast to a handle, which lets driver messages be
    /// sent without opening the device. The message parameters are pointer-sized.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveInMessage", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint waveInMessage(HWAVEIN__* device, uint message, nuint param1, nuint param2);

    /// <summary>
    /// Fills a caps struct for a device index; the size argument tells winmm how many bytes it may
    /// write, so callers pass sizeof of the exact struct.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveInGetDevCapsW", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint waveInGetDevCapsW(uint deviceId, tagWAVEINCAPSW* caps, uint capsSize);

    /// <summary>
    /// Returns how many input devices exist; valid device indexes run from zero up to this count
    /// minus one.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveInGetNumDevs", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint waveInGetNumDevs();

    /// <summary>
    /// Output counterpart of waveInMessage: the device argument may likewise be an index cast to a
    /// handle, and both parameters are pointer-sized.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveOutMessage", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint waveOutMessage(HWAVEOUT__* device, uint message, nuint param1, nuint param2);

    /// <summary>
    /// Output counterpart of waveInGetDevCapsW; the output struct also carries the Support flags.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveOutGetDevCapsW", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint waveOutGetDevCapsW(uint deviceId, tagWAVEOUTCAPSW* caps, uint capsSize);

    /// <summary>
    /// Output device count; WaveOutDevice.GetCount returns it cast to int.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs", ExactSpelling = false, CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint waveOutGetNumDevs();
}
