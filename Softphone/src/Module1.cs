/*
 * Connects managed code to a native softphone engine and also holds the startup and shutdown
 * support of a module that mixes managed and native code. Extern declarations reach engine, audio
 * and C runtime functions. The SoftphoneImpl callbacks read a GCHandle stored inside the native
 * object and pass each engine event to the managed ISoftphoneHandler it points at, so AllocHandler
 * has to run before the first event and FreeHandler after the last. Small helpers copy native
 * standard-library operations on raw pointers, including an allocator that gives large blocks
 * 32-byte alignment. Module loading counts the domain in initializedDomainCount and names each
 * stage in a GCHandle string slot, while exit-function lists are built and grown under a
 * reference-counted lock, with their bounds stored encoded.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using b;

internal partial class Module1
{
    /// <summary>
    /// Startup progress marker; ResetVtablesProgress sets it back to Progress.NotStarted.
    /// FixedAddressValueType keeps this static field at one address for its whole lifetime, so
    /// native code can hold a pointer to it, and the same holds for every field below.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress vtablesProgress;

    /// <summary>
    /// Encoded end pointer of the application-domain exit list. While the list is empty it holds
    /// the same encoded value as the begin pointer, which is how _initatexit_app_domain sets it up.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value of the lock object, kept as a pointer. Null means no handle is stored,
    /// and GetLockHandle then returns null.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* lockObjectHandle;

    /// <summary>
    /// Number of InitializeLock calls not yet matched by a ReleaseLock. AddLockReference sets it
    /// back to 0 each time it creates a new lock object.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockReferenceCount;

    /// <summary>
    /// Capacity of the application-domain exit list, counted in 4-byte entries and not in bytes. It
    /// starts at 32 and grows when _atexit_helper finds the list full.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Encoded start of the application-domain exit list, a block from Marshal.AllocHGlobal.
    /// DecodePointer must be applied before it is used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// DomainUnload sets this to 1 through Interlocked.Exchange on the first unload of an
    /// initialized domain. ResetUnloadStarted sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadStarted;

    /// <summary>
    /// Progress marker cleared by ResetNativeProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress nativeProgress;

    /// <summary>
    /// ResetDomainInitialized writes 0 here. DomainUnload reads it before it touches unloadStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainInitialized;

    /// <summary>
    /// Progress marker cleared by ResetPerProcessProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress perProcessProgress;

    /// <summary>
    /// Flag cleared by ResetInitializedFlag.
    /// </summary>
    [FixedAddressValueType]
    internal static bool initializedFlag;

    /// <summary>
    /// Progress marker cleared by ResetPerAppDomainProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress perAppDomainProgress;

    /// <summary>
    /// Windows function that undoes EncodePointer. The exit-list bounds can be used as addresses
    /// only after they pass through it.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Windows function that encodes a pointer value for storage. _atexit_helper and both
    /// _initatexit methods pass each new list bound through it before storing it.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// With the ThisCall convention the first argument is passed as the C++ this pointer, so p0
    /// must point to a live engine object; this holds for every ThisCall import here that takes a
    /// TOK_Softphone pointer. p4 points to a uint that the call can write.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneReadAudio(TOK_Softphone* p0, int p1, byte* p2, uint p3, uint* p4);

    /// <summary>
    /// AudioHandlerWriteAudio calls this and passes the engine pointer kept inside the audio
    /// handler.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneWriteAudio(TOK_Softphone* p0, int p1, byte* p2, uint p3, int p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteSizedArray(void* p0, uint p1);

    /// <summary>
    /// Two-argument delete. Deallocate uses the single-argument overload instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WinAudioHandlerDestructor(WinAudioHandler* p0);

    /// <summary>
    /// Builds the handler in the memory passed as p0 and returns a pointer of the same type.
    /// WinAudioHandlerDestructor above takes the same kind of pointer.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WinAudioHandler* WinAudioHandlerConstructor(WinAudioHandler* p0);

    /// <summary>
    /// SoftphoneSetString and SoftphoneGetString pass char pointers as raw addresses. No string
    /// marshalling is applied in either direction.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SoftphoneSetString(TOK_Softphone* p0, char* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SoftphoneGetString(TOK_Softphone* p0);

    /// <summary>
    /// The TOK_ErrorCode result is the engine's own status. Nothing in this class turns it into an
    /// exception, so each caller has to check it.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetInteger(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetKeyedString(TOK_Softphone* p0, int p1, char* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetMobileNetworkType(TOK_Softphone* p0, TOK_MobileNetworkType p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetMobileAecMode(TOK_Softphone* p0, TOK_MobileAecMode p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetEncodingMode(TOK_Softphone* p0, TOK_EncodingMode p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetEchoMode(TOK_Softphone* p0, TOK_EchoMode p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetSampleRate(TOK_Softphone* p0, TOK_SampleRate p1);

    /// <summary>
    /// Line-level calls take the line number as their second argument, right after the engine
    /// pointer.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetLineValue(TOK_Softphone* p0, int p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SoftphoneGetLineValueString(TOK_Softphone* p0, int p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandA(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SoftphoneGetLineUInt(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SoftphoneGetLineStringA(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandB(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandC(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SoftphoneGetLineStringB(TOK_Softphone* p0, int p1);

    /// <summary>
    /// The flag is written through p2 rather than returned. The return value is the TOK_ErrorCode
    /// of the call.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneGetLineFlagA(TOK_Softphone* p0, int p1, bool* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneGetLineFlagB(TOK_Softphone* p0, int p1, bool* p2);

    /// <summary>
    /// MarshalAs U1 passes the bool as a single byte, which matches a native bool. Default
    /// marshalling would send a 4-byte Win32 BOOL instead.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetLineFlag(TOK_Softphone* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    /// <summary>
    /// Takes a one-byte bool, a TOK_HoldAction and a uint along with the line number.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetLineHold(TOK_Softphone* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2, TOK_HoldAction p3, uint p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineStringCommandA(TOK_Softphone* p0, int p1, char* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineStringCommandB(TOK_Softphone* p0, int p1, char* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneRejectLine(TOK_Softphone* p0, int p1, TOK_RejectTreatment p2, char* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandD(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandE(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandF(TOK_Softphone* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineStringCommandC(TOK_Softphone* p0, int p1, char* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLineCommandG(TOK_Softphone* p0, int p1);

    /// <summary>
    /// Returns an int directly rather than a TOK_ErrorCode.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SoftphoneLookupLine(TOK_Softphone* p0, char* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneCommandA(TOK_Softphone* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SoftphoneSetStrings(TOK_Softphone* p0, char* p1, char* p2, char* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneSetProxy(TOK_Softphone* p0, TOK_ProxyType p1, char* p2, uint p3, TOK_SocksProxyVersion p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneCommandB(TOK_Softphone* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneStringCommand(TOK_Softphone* p0, char* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLogin(TOK_Softphone* p0, char* p1, TOK_LoginMethod p2, char* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_ErrorCode SoftphoneLoginWithDetails(TOK_Softphone* p0, TOK_LoginMethod p1, char* p2, char* p3, TOK_MobileNetworkType p4, char* p5, char* p6, char* p7, char* p8, char* p9, char* p10);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SoftphoneGetLineStringC(TOK_Softphone* p0, int p1);

    /// <summary>
    /// Native allocation that Allocate uses on both its paths. Allocate treats a null or zero
    /// result as failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);

    /// <summary>
    /// Cdecl call with a one-byte bool result. Each InitializeWavAudio overload checks it before
    /// any native audio setup.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsNativeInitialized();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// The three WavAudioFactoryConstructor overloads build in p0 and take four, two or no extra
    /// int arguments.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WavAudioFactory* WavAudioFactoryConstructor(WavAudioFactory* p0, int p1, int p2, int p3, int p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WavAudioFactory* WavAudioFactoryConstructor(WavAudioFactory* p0, int p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WavAudioFactory* WavAudioFactoryConstructor(WavAudioFactory* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WinAudioFactory* WinAudioFactoryConstructor(WinAudioFactory* p0);

    /// <summary>
    /// Win32 critical-section calls use StdCall. A section must go through
    /// InitializeCriticalSection before EnterCriticalSection or LeaveCriticalSection, and through
    /// DeleteCriticalSection after its last use.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WinAudioRelease(WinAudio* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WinAudio* WinAudioHandlerGetAudio(WinAudioHandler* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SoftphoneDestructor(TOK_Softphone* p0);

    /// <summary>
    /// Builds the engine object in the memory given as p0, with a uint and two char pointers as
    /// further arguments.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe TOK_Softphone* SoftphoneConstructor(TOK_Softphone* p0, uint p1, char* p2, char* p3);

    /// <summary>
    /// Allocate and Deallocate call this whenever one of their pointer or size checks fails.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

    /// <summary>
    /// Allocate calls this when the element count times the size, or the padded size, would not fit
    /// in a uint.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowAllocationOverflow();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    /// <summary>
    /// Standard memmove, so the two ranges may overlap. CopyChars calls it.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// DomainExitCallback calls this to run the C runtime teardown without ending the process.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    /// <summary>
    /// Win32 Sleep; the argument is a delay in milliseconds.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Passes the line, buffer, size and delay estimate straight to SoftphoneWriteAudio. The method
    /// returns void, so the engine's TOK_ErrorCode goes no further.
    /// </summary>
    internal unsafe static void AudioHandlerWriteAudio(Pritenex.Softphone.Internal.AudioHandler* t, int line, byte* buffer, uint size, int delayEstMs)
    {
        // The engine pointer is stored 4 bytes into the audio handler object.
        SoftphoneWriteAudio(*(TOK_Softphone**)((nint)t + 4), line, buffer, size, delayEstMs);
    }

    internal unsafe static void SoftphoneImplOnReconnect(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber)
    {
        // The managed handler's GCHandle sits 16 bytes into the native object, so this offset must
        // match the native layout.
        GetHandler((HandlerHandle*)((nint)t + 16)).OnReconnect(phoneNumber);
    }

    /// <summary>
    /// Each SoftphoneImpl callback works the same way: it finds the handler through the slot at
    /// offset 16 and passes the arguments on unchanged, except for the message-id narrowing further
    /// down.
    /// </summary>
    internal unsafe static void SoftphoneImplOnCallQualityChange(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, int qualityValue)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnCallQualityChange(line, qualityValue);
    }

    internal unsafe static void SoftphoneImplOnCallingIdUpdate(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, int phoneId, char* number, char* name)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnCallingIdUpdate(line, phoneId, number, name);
    }

    /// <summary>
    /// String arguments reach the handler as native char pointers. GetHandler does no conversion or
    /// copying.
    /// </summary>
    internal unsafe static void SoftphoneImplOnIncomingCall(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, char* toNumber, int fromPhoneId, char* fromNumber, char* fromName, char* fromDisplayName)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnIncomingCall(line, toNumber, fromPhoneId, fromNumber, fromName, fromDisplayName);
    }

    /// <summary>
    /// The DTMF digit arrives as a single signed byte.
    /// </summary>
    internal unsafe static void SoftphoneImplOnIncomingDtmf(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, sbyte dtmfDigit)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnIncomingDtmf(line, dtmfDigit);
    }

    internal unsafe static void SoftphoneImplOnLineStatusChange(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, TOK_LineStatus statusCode)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnLineStatusChange(line, statusCode);
    }

    internal unsafe static void SoftphoneImplOnForceLogout(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnForceLogout(phoneNumber);
    }

    internal unsafe static void SoftphoneImplOnDataUpdate(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber, TOK_DataUpdateType type)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnDataUpdate(phoneNumber, type);
    }

    internal unsafe static void SoftphoneImplOnPlaceCallFailed(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, TOK_PlaceCallStatus errorCode)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnPlaceCallFailed(line, errorCode);
    }

    /// <summary>
    /// addrList points to addrCount string pointers. A count of 0 is passed on as it is.
    /// </summary>
    internal unsafe static void SoftphoneImplOnServerAddrUpdate(Pritenex.Softphone.Internal.SoftphoneImpl* t, char** addrList, uint addrCount)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnServerAddrUpdate(addrList, addrCount);
    }

    internal unsafe static void SoftphoneImplOnStateChange(Pritenex.Softphone.Internal.SoftphoneImpl* t, TOK_State stateCode)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnStateChange(stateCode);
    }

    internal unsafe static void SoftphoneImplOnConferenceEvent(Pritenex.Softphone.Internal.SoftphoneImpl* t, int line, TOK_ConfEvent confEvent, uint participantId)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnConferenceEvent(line, confEvent, participantId);
    }

    internal unsafe static void SoftphoneImplOnSmsMsgDeleted(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber, ulong messageId)
    {
        // The 64-bit message id is cut down to int, so ids above int.MaxValue arrive changed.
        GetHandler((HandlerHandle*)((nint)t + 16)).OnSmsMsgDeleted(phoneNumber, (int)messageId);
    }

    /// <summary>
    /// Same narrowing as the delete callback. C# casts are unchecked by default, so the id keeps
    /// only its low 32 bits: 4294967297 arrives as 1 and 2147483648 arrives as -2147483648.
    /// </summary>
    internal unsafe static void SoftphoneImplOnSmsMsgRead(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber, ulong messageId)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnSmsMsgRead(phoneNumber, (int)messageId);
    }

    internal unsafe static void SoftphoneImplOnVmMsgDeleted(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber, ulong messageId)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnVmMsgDeleted(phoneNumber, (int)messageId);
    }

    internal unsafe static void SoftphoneImplOnVmMsgRead(Pritenex.Softphone.Internal.SoftphoneImpl* t, char* phoneNumber, ulong messageId)
    {
        GetHandler((HandlerHandle*)((nint)t + 16)).OnVmMsgRead(phoneNumber, (int)messageId);
    }

    internal static void InitializeWavAudio()
    {
        // These calls have no effect once native code reports that it is already initialized.
        if (!IsNativeInitialized())
        {
            InitWaveAudioNative();
        }
    }

    /// <summary>
    /// The arguments keep their order, waveIn first and then waveOut.
    /// </summary>
    internal static void InitializeWavAudio(int waveIn, int waveOut)
    {
        if (!IsNativeInitialized())
        {
            InitWaveAudioNative(waveIn, waveOut);
        }
    }

    /// <summary>
    /// The mixer values come before the wave values, in that order.
    /// </summary>
    internal static void InitializeWavAudio(int mixerIn, int mixerOut, int waveIn, int waveOut)
    {
        if (!IsNativeInitialized())
        {
            InitWaveAudioNative(mixerIn, mixerOut, waveIn, waveOut);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static Pritenex.Softphone.Internal.ISoftphoneHandler GetHandler(HandlerHandle* t)
    {
        // The holder stores a 32-bit GCHandle value, which keeps the handler object alive and
        // reachable from native memory. It stays valid only until FreeHandler runs.
        IntPtr intPtr = new IntPtr(*(int*)t);
        // Converting an IntPtr of zero, as FreeHandler leaves behind, throws
        // InvalidOperationException. An event that arrives after FreeHandler therefore fails here.
        GCHandle handle = (GCHandle)intPtr;
        // The cast throws InvalidCastException if the target is not an ISoftphoneHandler. A null
        // target gives null.
        return (Pritenex.Softphone.Internal.ISoftphoneHandler)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeHandler(HandlerHandle* t)
    {
        // Reads the same 4-byte slot that AllocHandler wrote. A second call finds 0, and the
        // conversion throws before Free is reached.
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle handle = (GCHandle)intPtr;
        // After the handle is freed the slot is zeroed, so a later read finds 0 rather than a
        // stale handle.
        handle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Writes the handle into the first 4 bytes of holder and returns holder itself, so the result
    /// can be used wherever a constructed holder pointer is expected.
    /// </summary>
    internal unsafe static HandlerHandle* AllocHandler(HandlerHandle* holder, Pritenex.Softphone.Internal.ISoftphoneHandler handler)
    {
        // A normal (non-pinned) handle is enough because the handler is only reached through the
        // handle, never by address.
        IntPtr value = (IntPtr)GCHandle.Alloc(handler);
        *(int*)holder = (int)value;
        return holder;
    }

    /// <summary>
    /// Releases the exception held at t through the runtime's __ExceptionPtrDestroy.
    /// </summary>
    internal unsafe static void ExceptionPtrDestroy(std.exception_ptr* t)
    {
        __ExceptionPtrDestroy((void*)t);
    }

    /// <summary>
    /// Copy assignment: the runtime copies _Rhs into t, and t is returned so that assignments can
    /// be chained.
    /// </summary>
    [SpecialName]
    internal unsafe static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* t, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy((void*)t, (void*)_Rhs);
        return t;
    }

    /// <summary>
    /// Placement form of new. No memory is allocated, _Size is ignored and the caller's address is
    /// returned unchanged.
    /// </summary>
    internal unsafe static void* @new(uint _Size, void* _Where)
    {
        return _Where;
    }

    internal unsafe static sbyte* CopyChars(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        // A zero count skips memmove and returns the destination unchanged.
        return (_Count != 0) ? ((sbyte*)memmove(_First1, _First2, _Count)) : _First1;
    }

    /// <summary>
    /// Copies exactly one byte from _Right to _Left.
    /// </summary>
    internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Writes 0 into the first 4 bytes of t and reads nothing from A_0.
    /// </summary>
    [SpecialName]
    internal unsafe static std._Container_base12* ContainerBaseAssign(std._Container_base12* t, std._Container_base12* A_0)
    {
        *(int*)t = 0;
        return t;
    }

    /// <summary>
    /// A null parent leaves t untouched. Otherwise the first 4 bytes of the parent are copied into
    /// the first 4 bytes of t.
    /// </summary>
    internal unsafe static void IteratorAdopt(std._Iterator_base12* t, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(int*)t = *(int*)_Parent;
        }
    }

    /// <summary>
    /// Returns a block for _Count elements of _Sz bytes each. When _Try_aligned_allocation is true
    /// and the total reaches 4096 bytes, the block starts on a 32-byte boundary and keeps its raw
    /// address just below that start, so it must be freed through Deallocate with the same count
    /// and size.
    /// </summary>
    internal unsafe static void* Allocate(uint _Count, uint _Sz, [MarshalAs(UnmanagedType.U1)] bool _Try_aligned_allocation)
    {
        // Zero elements yields null without allocating; Deallocate with a zero count takes the
        // small-block path.
        if (_Count == 0)
        {
            return null;
        }
        // Dividing instead of multiplying detects a wrap of _Count * _Sz before the product is
        // computed. _Sz must not be zero.
        if (uint.MaxValue / _Sz < _Count)
        {
            ThrowAllocationOverflow();
        }
        void* result;
        // This product cannot wrap after the division check. For example, _Count 1000 and _Sz 4
        // give 4000, which is under the aligned threshold, so the block takes the plain path even
        // when alignment is requested.
        uint size = _Count * _Sz;
        if (_Try_aligned_allocation && 4096 <= size)
        {
            uint paddedSize = size + 35;
            // Adding 35 to a size near uint.MaxValue wraps, and the wrapped value ends up smaller
            // than the original size.
            if (paddedSize <= size)
            {
                ThrowAllocationOverflow();
            }
            // The raw address is kept as a uint, the width of the 4-byte slot it is later written
            // into.
            uint raw = (uint)@new(paddedSize);
            if (raw == 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // Round up to the next 32-byte boundary inside the padded block; the extra 35 bytes
            // cover up to 31 bytes of shift plus the 4-byte slot below the result. Example: raw
            // 0x1004 gives 0x1027 & ~31 = 0x1020, leaving 0x1C bytes before it.
            result = (void*)((raw + 35) & 4294967264u);
            *(int*)((nint)result - 4) = (int)raw;
        }
        else
        {
            result = @new(size);
            if (result == null)
            {
                _invalid_parameter_noinfo_noreturn();
            }
        }
        return result;
    }

    /// <summary>
    /// Frees a block that came from Allocate. _Count and _Sz must be the values used when
    /// allocating, because their product alone decides whether the raw pointer is read back.
    /// </summary>
    internal unsafe static void Deallocate(void* _Ptr, uint _Count, uint _Sz)
    {
        // As in Allocate, a _Sz of 0 would divide by zero here.
        if (_Count > uint.MaxValue / _Sz)
        {
            _invalid_parameter_noinfo_noreturn();
        }
        // This threshold must match the one in Allocate, otherwise a large aligned block would be
        // freed at its shifted address or a small block would be read for a raw pointer it never
        // stored.
        if (4096 <= _Count * _Sz)
        {
            // The aligned path always rounds to a 32-byte boundary, so any of the low 5 bits being
            // set means the pointer did not come from that path.
            if (((nint)_Ptr & 31) != 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // Blocks of 4096 bytes or more that Allocate made with alignment keep the raw pointer
            // in the 4 bytes just below the aligned address; it is read back here so the original
            // block is freed.
            uint raw = (uint)(*(int*)((nint)_Ptr - 4));
            if (!(raw < (nuint)_Ptr))
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // The aligned pointer must sit between 4 and 35 bytes above the raw one, matching the
            // padding added in Allocate; any other gap means the pointer did not come from the
            // aligned path.
            uint distance = (uint)((nint)_Ptr - (int)raw);
            // Worked example with Allocate's numbers: raw 0x1004 and _Ptr 0x1020 give a distance
            // of 0x1C, which is 28, and that passes both bounds.
            if (4 > distance)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            if (distance > 35)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            _Ptr = (void*)raw;
        }
        // Frees the raw block for aligned allocations, or the pointer as given for smaller ones. A
        // zero count gives a product of 0, so the null returned by a zero-count Allocate also
        // reaches this call.
        delete(_Ptr);
    }

    /// <summary>
    /// Assignment that copies nothing from A_0 and only returns t.
    /// </summary>
    [SpecialName]
    internal unsafe static std.br* BrAssign(std.br* t, std.br* A_0)
    {
        return t;
    }

    /// <summary>
    /// DestroyDe, DestroyDi, DestroyDm and DestroyBxty have empty bodies, so nothing is released
    /// when they run.
    /// </summary>
    internal unsafe static void DestroyDe(std.de* t)
    {
    }

    internal unsafe static void DestroyDi(std.di* t)
    {
    }

    internal unsafe static void DestroyDm(std.dm* t)
    {
    }

    internal unsafe static void DestroyBxty(std.dm._Bxty* t)
    {
    }

    /// <summary>
    /// Returns the allocator pointer it was given. Neither t nor the std._Nil argument is used.
    /// </summary>
    internal unsafe static std.dn* SelectAllocator(std.dn* t, std.dn* allocator, std._Nil A_0)
    {
        return allocator;
    }

    internal unsafe static uint* GetSizeRef(std.de* t)
    {
        // Size is stored 16 bytes into the object and capacity at 20; these offsets must match the
        // native layout.
        return (uint*)((nint)t + 16);
    }

    /// <summary>
    /// The GetAllocator helpers return the object's own address, because the std.dn part starts at
    /// offset 0.
    /// </summary>
    internal unsafe static std.dn* GetAllocatorDe(std.de* t)
    {
        return (std.dn*)t;
    }

    internal unsafe static std.dn* GetAllocatorDeConst(std.de* t)
    {
        return (std.dn*)t;
    }

    internal unsafe static std.dn* GetAllocatorDi(std.di* t)
    {
        return (std.dn*)t;
    }

    internal unsafe static std.dn* GetAllocatorDiConst(std.di* t)
    {
        return (std.dn*)t;
    }

    /// <summary>
    /// Returns t unchanged without reading _Al.
    /// </summary>
    internal unsafe static std.ea* ConstructAllocator(std.ea* t, std.ea* _Al)
    {
        return t;
    }

    /// <summary>
    /// With an element size of 1, the count is also the byte count. A buffer of 4096 or more chars
    /// freed here therefore takes Deallocate's aligned path, and it must have come from
    /// AllocateCharsDn or AllocateCharsEa with the same count.
    /// </summary>
    internal unsafe static void DeallocateCharsDn(std.dn* t, sbyte* _Ptr, uint _Count)
    {
        Deallocate(_Ptr, _Count, 1u);
    }

    /// <summary>
    /// Capacity field at offset 20, the 4 bytes that follow the size field returned by GetSizeRef.
    /// </summary>
    internal unsafe static uint* GetCapacityRef(std.de* t)
    {
        return (uint*)((nint)t + 20);
    }

    internal unsafe static uint* GetSizeRefConst(std.de* t)
    {
        return (uint*)((nint)t + 16);
    }

    /// <summary>
    /// GetBuffer and the GetValue helpers also return the object's own address, so the buffer and
    /// the value both start at offset 0.
    /// </summary>
    internal unsafe static std.dm._Bxty* GetBuffer(std.de* t)
    {
        return (std.dm._Bxty*)t;
    }

    internal unsafe static std.dm* GetValueDe(std.de* t)
    {
        return (std.dm*)t;
    }

    internal unsafe static std.dm* GetValueDeConst(std.de* t)
    {
        return (std.dm*)t;
    }

    internal unsafe static uint ClampSize(std.bs* t, uint _Off, uint _Size)
    {
        // The size field sits 16 bytes into the object. The result is min(_Size, size - _Off);
        // _Off must not exceed the size, otherwise the subtraction wraps.
        uint remaining = (uint)(*(int*)((nint)t + 16)) - _Off;
        // Example: with a stored size of 10 and _Off 4, 6 remain, so a request for 8 returns 6 and
        // a request for 3 returns 3.
        return (_Size <= remaining) ? _Size : remaining;
    }

    internal unsafe static std.dm* GetValueDi(std.di* t)
    {
        return (std.dm*)t;
    }

    internal unsafe static std.dm* GetValueDiConst(std.di* t)
    {
        return (std.dm*)t;
    }

    /// <summary>
    /// A fixed limit that does not depend on t; it is one less than uint.MaxValue.
    /// </summary>
    internal unsafe static uint MaxSizeBs(std.bs* t)
    {
        return 4294967294u;
    }

    [SpecialName]
    internal unsafe static std.eb* EbAssign(std.eb* t, std.eb* A_0)
    {
        return t;
    }

    internal unsafe static void DeallocateCharsEa(std.ea* t, sbyte* _Ptr, uint _Count)
    {
        Deallocate(_Ptr, _Count, 1u);
    }

    [SpecialName]
    internal unsafe static std.ea* EaAssign(std.ea* t, std.ea* A_0)
    {
        return t;
    }

    /// <summary>
    /// MaxSizeDn, MaxSizeEaStatic and MaxSizeEa all return uint.MaxValue whatever arguments they
    /// get.
    /// </summary>
    internal unsafe static uint MaxSizeDn(std.dn* t, std._Nil A_0)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Allocates _Count bytes with alignment allowed. Buffers of 4096 bytes or more come back
    /// 32-byte aligned and must be freed with DeallocateCharsDn or DeallocateCharsEa using the same
    /// count.
    /// </summary>
    internal unsafe static sbyte* AllocateCharsDn(std.dn* t, uint _Count)
    {
        return (sbyte*)Allocate(_Count, 1u, _Try_aligned_allocation: true);
    }

    internal unsafe static uint MaxSizeEaStatic(std.ea* _Al)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Same as AllocateCharsDn; t is not used.
    /// </summary>
    internal unsafe static sbyte* AllocateCharsEa(std.ea* t, uint _Count)
    {
        return (sbyte*)Allocate(_Count, 1u, _Try_aligned_allocation: true);
    }

    internal unsafe static uint MaxSizeEa(std.ea* t)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// The AddressOf, Forward and Move helpers return their argument unchanged, so no data is
    /// copied or moved.
    /// </summary>
    internal unsafe static std.dn* AddressOfDn(std.dn* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns t without reading _Right.
    /// </summary>
    internal unsafe static std.dn* ConstructDnFromEa(std.dn* t, std.ea* _Right)
    {
        return t;
    }

    internal unsafe static sbyte** ForwardCharPtrPtr(sbyte** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Empty body; the stored char pointer needs no teardown.
    /// </summary>
    internal unsafe static void DestroyDnPtr(std.dn* t, sbyte** _Ptr)
    {
    }

    internal unsafe static sbyte* ForwardCharPtr(sbyte* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Copies the 4-byte pointer value read from _Val into _Ptr. A null _Ptr skips the write.
    /// </summary>
    internal unsafe static void ConstructDnPtr(std.dn* t, sbyte** _Ptr, sbyte** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    internal unsafe static std.dm._Bxty* ForwardBxty(std.dm._Bxty* t)
    {
        return t;
    }

    internal unsafe static std.dn* MoveDn(std.dn* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.ea* MoveEa(std.ea* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyEaPtrStatic(std.ea* _Al, sbyte** _Ptr)
    {
    }

    internal unsafe static sbyte** MoveCharPtrPtr(sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same copy as ConstructDnPtr, without the t argument.
    /// </summary>
    internal unsafe static void ConstructEaPtrStatic(std.ea* _Al, sbyte** _Ptr, sbyte** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    /// <summary>
    /// Returns t without copying anything from _Right.
    /// </summary>
    internal unsafe static std.dn* CopyDn(std.dn* t, std.dn* _Right)
    {
        return t;
    }

    internal unsafe static void DestroyEaPtr(std.ea* t, sbyte** _Ptr)
    {
    }

    internal unsafe static void ConstructEaPtr(std.ea* t, sbyte** _Ptr, sbyte** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    /// <summary>
    /// The exception carries both the failure that stopped the load and the one raised during
    /// cleanup. nestedException is null when the cleanup threw something that is not an Exception.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Wraps a stage message, as read from the handle string, in a ModuleLoadException.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// InitializeUninitializer uses this to register DomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal unsafe static Guid ToGuid(_GUID* guid)
    {
        // Fields are read in Windows GUID layout: a 4-byte value, two 2-byte values, then 8 single
        // bytes.
        return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Managed code may run only after native DllMain has moved past the attach stage, which
        // means a reason value greater than 1.
        return __scrt_native_dllmain_reason > 1;
    }

    [SecuritySafeCritical]
    internal unsafe static int EmptyDomainCallback(void* cookie)
    {
        // The callback does nothing and returns 0.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitializeNative()
    {
        // Initialize native code either for the first managed entry (qq, unless ko is already set)
        // or when the native runtime is still uninitialized and kv is clear.
        return (qq() && !ko) || (qr() && !kv && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetModuleFlag()
    {
        return km;
    }

    /// <summary>
    /// Each Reset method writes the zero, false or NotStarted value back into one startup marker.
    /// </summary>
    internal static void ResetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void ResetUnloadStarted()
    {
        unloadStarted = 0;
    }

    internal static void ResetInitializedFlag()
    {
        initializedFlag = false;
    }

    internal static void ResetPerAppDomainProgress()
    {
        perAppDomainProgress = Progress.NotStarted;
    }

    internal static void ResetPerProcessProgress()
    {
        perProcessProgress = Progress.NotStarted;
    }

    internal static void ResetVtablesProgress()
    {
        vtablesProgress = Progress.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        nativeProgress = Progress.NotStarted;
    }

    /// <summary>
    /// Sets the stage message first, so if the call below throws, a failure message read later from
    /// the handle string names the default-appdomain setup.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultDomain(LanguageSupport* t)
    {
        SetHandleString((StringHandle*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        qu();
    }

    /// <summary>
    /// Follows the same stage-message pattern as InitializeDefaultDomain, then registers
    /// DomainUnload as the handler to call on unload.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void InitializeUninitializer(LanguageSupport* t)
    {
        SetHandleString((StringHandle*)t, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    /// <summary>
    /// DomainUnload and Cleanup share this, and both run it after decrementing
    /// initializedDomainCount.
    /// </summary>
    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal unsafe static int DomainExitCallback(void* cookie)
    {
        // Native C runtime teardown through _cexit runs only when ks marks that this path started
        // the native runtime. The startup state is then reset so a later load can initialize it
        // again.
        _exit_callback();
        ko = false;
        if (ks)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            ks = false;
        }
        kv = false;
        // Returns 0 whether or not the C runtime teardown ran.
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void DomainUnload(object A_0, EventArgs A_1)
    {
        // Nothing runs unless this domain finished initializing; a second unload event finds
        // unloadStarted already set and skips the block.
        if (domainInitialized != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
        {
            // The counter is decremented before the exit callbacks run, so the last domain out
            // also runs rl afterwards. The unloadStarted exchange makes sure this happens only
            // once per domain.
            bool flag = Interlocked.Decrement(ref initializedDomainCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                rl();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void Cleanup(LanguageSupport* t, Exception innerException)
    {
        try
        {
            // Same sequence as DomainUnload. Any exception during cleanup is reported together
            // with the exception that caused the load failure.
            bool flag = Interlocked.Decrement(ref initializedDomainCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                rl();
            }
        }
        catch (Exception nestedException)
        {
            // The nested exception is raised from inside the catch block, so the load failure
            // passed in travels with it as innerException.
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            // Thrown objects that are not Exception instances land here and are reported with a
            // null nested exception.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Creates the handle slot with a null target. SetHandleString and GetHandleString work only
    /// after this call.
    /// </summary>
    [SecurityCritical]
    internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* t)
    {
        AllocHandleString((StringHandle*)t);
        return t;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so a later GetHandleString on it would throw
    /// InvalidOperationException.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void DestroyLanguageSupport(LanguageSupport* t)
    {
        FreeHandleString((StringHandle*)t);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void InitializeLanguageSupport(LanguageSupport* t)
    {
        bool decrementRequired = false;
        // Prepares the constrained region in advance, so the catch and finally code below can run
        // during a failure without needing new JIT work.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The handle string names the current stage. A failure message is taken from it, so
            // each stage overwrites it before doing its work.
            SetHandleString((StringHandle*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally block of an empty try so that a thread abort
            // cannot fall between the increment and setting decrementRequired. The two steps
            // happen together or not at all.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref initializedDomainCount);
                decrementRequired = true;
            }
            ri(t);
        }
        catch (Exception innerException)
        {
            // Cleanup runs only if initializedDomainCount was actually incremented. The original
            // exception is rethrown wrapped in a ModuleLoadException either way.
            if (decrementRequired)
            {
                Cleanup(t, innerException);
            }
            // The message names whichever stage last wrote the handle string before the exception
            // left.
            ThrowModuleLoadException(GetHandleString((StringHandle*)t), innerException);
        }
        catch
        {
            // Throws that are not Exception objects take the same route, with no inner exception.
            if (decrementRequired)
            {
                Cleanup(t, null);
            }
            ThrowModuleLoadException(GetHandleString((StringHandle*)t), null);
        }
    }

    /// <summary>
    /// Returns the string target of the slot. A null target, as left by AllocHandleString, gives
    /// null.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string GetHandleString(StringHandle* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle handle = (GCHandle)intPtr;
        return (string)handle.Target;
    }

    /// <summary>
    /// Replaces the target in place. The handle value in the slot stays the same, so t itself is
    /// not written.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static StringHandle* SetHandleString(StringHandle* t, string p)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle handle = (GCHandle)intPtr;
        handle.Target = p;
        return t;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeHandleString(StringHandle* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Allocates a normal handle with a null target. Its value is written into the 4-byte slot at
    /// t.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static StringHandle* AllocHandleString(StringHandle* t)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = (int)value;
        return t;
    }

    /// <summary>
    /// Converts count to uint and calls the uint overload of __ehvec_dtor, so count must not be
    /// negative.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
    {
        __ehvec_dtor(ptr, size, (uint)count, destructor);
    }

    /// <summary>
    /// The handle is returned boxed as a ValueType.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType GetLockHandle()
    {
        // A null handle means no lock object has been stored.
        return (lockObjectHandle != null) ? ((ValueType)GCHandle.FromIntPtr(new IntPtr(lockObjectHandle))) : null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void SetLockObject(object value)
    {
        // The old handle value is dropped before StoreLockObject stores the new object.
        lockObjectHandle = null;
        StoreLockObject(value);
    }

    /// <summary>
    /// True when GetLockObject yields an object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LockExists()
    {
        return GetLockObject() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        // The first reference creates the lock object and resets the count; each caller must pair
        // InitializeLock with ReleaseLock, and the last release runs FreeLockObject.
        if (!LockExists())
        {
            SetLockObject(new object());
            lockReferenceCount = 0;
        }
        lockReferenceCount++;
    }

    /// <summary>
    /// Example: two InitializeLock calls raise the count to 2. The first ReleaseLock leaves 1, and
    /// the second reaches 0 and frees the lock object. A release with no matching add takes the
    /// count below zero, and then no free happens.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        lockReferenceCount--;
        if (lockReferenceCount == 0)
        {
            FreeLockObject();
        }
    }

    /// <summary>
    /// Monitor.Enter blocks until the lock is free. ExitLock must be called on the same thread to
    /// release it.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false at once when no lock object exists. Otherwise it waits in EnterLock and then
    /// returns true.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        if (LockExists())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    /// <summary>
    /// Exits only when a lock object exists. Callers pair it with a TryEnterLock that returned
    /// true.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (LockExists())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    /// <summary>
    /// Adds a reference, which creates the lock on first use, and reports whether a lock object now
    /// exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return LockExists();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        ReleaseLockReference();
    }

    /// <summary>
    /// Appends func to an exit list described by three pointers: its capacity in entries and its
    /// encoded begin and end bounds. It returns 0 when func was stored and -1 otherwise.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        bool lockTaken = true;
        delegate*<void> added = null;
        // A null function is refused before the lock is touched.
        if (func == null)
        {
            return -1;
        }
        // When the lock object does not exist, nothing is registered and the function returns -1.
        if (TryEnterLock() == lockTaken)
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // Bytes in use between the decoded bounds. For example, 5 stored entries give
                    // 20 bytes, and shifting right by 2 turns that back into 5 entries.
                    int byteCount = (int)((nint)end - (nint)begin);
                    // Grow when the list is already full. byteCount >> 2 is the number of 4-byte
                    // entries in use, and size - 1 < used means there is no free slot left.
                    if (*__pexit_list_size - 1 < (uint)byteCount >> 2)
                    {
                        try
                        {
                            // Example of the test above: with a size of 32 and 32 entries stored,
                            // 31 < 32 holds and the list grows. With 31 entries stored, 31 < 31
                            // fails, and the new entry fills the last slot.
                            uint currentBytes = *__pexit_list_size * 4;
                            // Growth doubles the capacity but adds at most 2048 bytes (512
                            // entries) each time. Example: 32 entries (128 bytes) grow to 256
                            // bytes, and the size becomes 64.
                            uint growBytes = (currentBytes < 2048u) ? currentBytes : 2048u;
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growBytes)));
                            // end is rebuilt from its byte offset because the block may have
                            // moved; the old end pointer is not valid after the reallocation.
                            end = (delegate*<void>*)((nint)grown.ToPointer() + byteCount);
                            begin = (delegate*<void>*)grown.ToPointer();
                            uint currentSize = *__pexit_list_size;
                            // The entry count grows by the same amount as the bytes, at most 512
                            // entries at a time. For example, 1024 entries (4096 bytes) become
                            // 1536 entries (6144 bytes).
                            uint growSize = (512u < currentSize) ? 512u : currentSize;
                            *__pexit_list_size = currentSize + growSize;
                        }
                        catch (OutOfMemoryException)
                        {
                            // If doubling fails, a second attempt adds only room for 2 entries (8
                            // bytes), and the size goes up by the same 2.
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 8)));
                            // end is rebuilt here by moving it the same distance that begin moved.
                            end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 2;
                        }
                    }
                    *end = func;
                    // The new entry is written at the old end, then end moves forward one 4-byte
                    // slot, and both bounds are encoded and stored back.
                    end++;
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // Runs even when an exception escapes, so the monitor taken by TryEnterLock is
                // always released.
                TryExitLock();
            }
            // added stays null if an OutOfMemoryException was swallowed, and that case turns into
            // a -1 result.
            if (added != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns 1 after creating the module-level list, or 0 when no lock object could be set up.
    /// Unlike _initatexit_app_domain, it reports that failure to the caller.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool lockTaken = true;
        int result = 0;
        if (InitializeLock() == lockTaken)
        {
            // The list starts with 128 bytes, which is room for 32 four-byte entries, matching the
            // size of 32. The bounds are stored encoded.
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool lockTaken = true;
        if (InitializeLock() == lockTaken)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        // Returns 1 even when the lock could not be set up and no list was allocated.
        return 1;
    }

    /// <summary>
    /// Handle of the module that defines ThisModule. ResolveMethodPointer resolves metadata tokens
    /// against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        // The function pointer holds a metadata token, not a code address; it is resolved against
        // this module to get the real entry point.
        RuntimeMethodHandle methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken);
        // GetFunctionPointer gives the native entry point of the resolved method, which is
        // returned as an unmanaged function pointer.
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
