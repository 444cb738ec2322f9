// Stand-in for the native softphone engine that Pritenex.Softphone wraps: every tok_* function
// the wrapper calls, with no network and no audio. It keeps each softphone's state (audio
// settings, volumes, the numbers logged in on its two lines, calls, conferences, recordings)
// and reports changes through the handler that the wrapper's SoftphoneImpl holds, the way an
// engine would. Numbers logged in on any softphone of the process can call each other; other
// numbers answer at once. A refused call returns an error code and leaves its reason for
// tok_GetLastError of its line (TOK_LINE_NONE when the call has none); nothing throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Pritenex.Softphone;
using Pritenex.Softphone.Internal;

/// <summary>
/// Most tok_* entry points run through Attempt under the one static lock: it finds the Phone by the
/// handle that tok_CreateSoftphone stored in the SoftphoneImpl, and it turns a Refusal thrown by
/// the checks into the returned error code, or into a fixed fallback value, while keeping the
/// message per line for tok_GetLastError. Phones and LoggedIn are shared across the process, so a
/// Dial from one softphone calls the handler of another, and every handler runs while the lock is
/// held. Returned strings stay in unmanaged memory that the Phone owns until they are replaced or
/// until tok_DestroySoftphone frees them.
/// </summary>
internal static unsafe class Native
{
    private const string Version = "Softphone engine stand-in 1.0";
    private const string DtmfDigits = "0123456789*#ABCD";
    private const int CallQuality = 5;
    private const long ConferenceNumberBase = 5550800;

    private sealed class Refusal : Exception
    {
        public Refusal(TOK_ErrorCode code, string reason) : base(reason)
        {
            Code = code;
        }

        public TOK_ErrorCode Code { get; }
    }

    private sealed class Call
    {
        public string Id;
        public Line Peer;
        public string PeerNumber;
        public bool Incoming;
        public bool Connected;
    }

    private sealed class Conference
    {
        public string Number;
        public uint StartTime;
        public SortedDictionary<uint, string> Participants = new SortedDictionary<uint, string>();
    }

    private sealed class Line
    {
        public Phone Phone;
        public int Id;
        public string Number;
        public string Credentials;
        public TOK_LoginMethod Method;
        public Call Call;
        public Conference Conference;
        public FileStream Recording;
    }

    private sealed class Phone
    {
        public SoftphoneImpl* Impl;
        public Line[] Lines;
        public Dictionary<int, string> Errors = new Dictionary<int, string>();
        public Dictionary<string, IntPtr> Texts = new Dictionary<string, IntPtr>();
        public bool Audio;
        public TOK_SampleRate SampleRate = TOK_SampleRate.TOK_SAMPLE_RATE_8000;
        public TOK_EchoMode EchoMode;
        public TOK_EncodingMode EncodingMode;
        public TOK_MobileAecMode AecMode;
        public TOK_MobileNetworkType Network;
        public TOK_ProxyType ProxyType;
        public string ProxyHost;
        public ushort ProxyPort;
        public TOK_SocksProxyVersion SocksVersion;
        public string[] ProxyLogin;
        public string Trace;
        public int OutputVolume = 50;
        public int InputVolume = 50;
        public bool OutputMuted;

        public ISoftphoneHandler Handler => Impl->Handler;

        /// <summary>
        /// A copy of the text in unmanaged memory, valid until the next text under the key.
        /// </summary>
        public char* Text(string key, string value)
        {
            IntPtr old;
            if (Texts.TryGetValue(key, out old))
                Marshal.FreeHGlobal(old);
            var text = Marshal.StringToHGlobalUni(value);
            Texts[key] = text;
            return (char*)text;
        }
    }

    private static readonly object Sync = new object();
    private static readonly Dictionary<IntPtr, Phone> Phones = new Dictionary<IntPtr, Phone>();
    private static readonly Dictionary<string, Line> LoggedIn = new Dictionary<string, Line>();
    private static long _lastId;
    private static int _mixerIn = -1, _mixerOut = -1, _waveIn = -1, _waveOut = -1;

    #region Plumbing

    private static void Refuse(TOK_ErrorCode code, string reason)
    {
        throw new Refusal(code, reason);
    }

    /// <summary>
    /// Runs a call on the softphone; a refusal is kept as the line's last error, and the call
    /// gives what refused makes of its error code.
    /// </summary>
    private static T Attempt<T>(SoftphoneImpl* impl, int line, Func<Phone, T> call, Func<TOK_ErrorCode, T> refused)
    {
        lock (Sync)
        {
            Phone phone;
            if (impl == null || !Phones.TryGetValue(impl->Softphone, out phone))
                return refused(TOK_ErrorCode.TOK_ERROR_CODE_NO_SOFTPHONE);
            try
            {
                return call(phone);
            }
            catch (Refusal e)
            {
                phone.Errors[line] = e.Message;
                return refused(e.Code);
            }
        }
    }

    private static T Run<T>(SoftphoneImpl* impl, int line, Func<Phone, T> call, T refused)
    {
        return Attempt(impl, line, call, code => refused);
    }

    private static TOK_ErrorCode Run(SoftphoneImpl* impl, int line, Action<Phone> call)
    {
        return Attempt(impl, line, phone => { call(phone); return TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS; }, code => code);
    }

    /// <summary>
    /// A text of the softphone's, returned as the engine returns strings: valid until the next
    /// text of the same kind and line. Null when there is none.
    /// </summary>
    private static char* Text(SoftphoneImpl* impl, int line, string kind, Func<Phone, string> get)
    {
        lock (Sync)
        {
            string value = Run(impl, line, get, null);
            return value == null ? null : Phones[impl->Softphone].Text(kind + " " + line, value);
        }
    }

    private static string Str(char* value)
    {
        return value == null ? null : new string(value);
    }

    private static bool Dialable(string number)
    {
        return !string.IsNullOrEmpty(number) && number.TrimStart('+').All(char.IsDigit) && number.TrimStart('+').Length >= 3;
    }

    private static void Defined<T>(T value) where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not a " + typeof(T).Name + ": " + value);
    }

    private static Line LineOf(Phone phone, int line)
    {
        var found = phone.Lines.FirstOrDefault(l => l.Id == line);
        if (found == null)
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_LINE, "No such line: " + line);
        return found;
    }

    private static Line LoggedInLine(Phone phone, int line)
    {
        var found = LineOf(phone, line);
        if (found.Number == null)
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, "No number is logged in on line " + line + ".");
        return found;
    }

    private static Line Connected(Phone phone, int line)
    {
        var found = LineOf(phone, line);
        if (found.Call == null || !found.Call.Connected)
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "No call is connected on line " + line + ".");
        return found;
    }

    private static Conference ConferenceOf(Phone phone, int line)
    {
        var conference = LineOf(phone, line).Conference;
        if (conference == null)
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "No conference is held on line " + line + ".");
        return conference;
    }

    private static string NewId()
    {
        return (++_lastId).ToString();
    }

    #endregion

    #region Reports

    private static void Status(Line line, TOK_LineStatus status)
    {
        line.Phone.Handler.OnLineStatusChange(line.Id, status);
    }

    private static void State(Phone phone)
    {
        phone.Handler.OnStateChange(phone.Lines.Any(l => l.Number != null) ? TOK_State.TOK_STATE_LOGGED_IN : TOK_State.TOK_STATE_LOGGED_OUT);
    }

    private static void CallingId(Line line, string number)
    {
        fixed (char* text = number ?? "", name = "")
            line.Phone.Handler.OnCallingIdUpdate(line.Id, PhoneId.TOK_PHONE_ID_NONE, text, name);
    }

    private static void ServerAddresses(Phone phone, string[] servers)
    {
        var list = servers.Select(Marshal.StringToHGlobalUni).ToArray();
        try
        {
            fixed (IntPtr* addresses = list)
                phone.Handler.OnServerAddrUpdate((char**)addresses, (uint)list.Length);
        }
        finally
        {
            foreach (var address in list)
                Marshal.FreeHGlobal(address);
        }
    }

    private static void ConferenceEvent(Line line, TOK_ConfEvent confEvent, uint participant)
    {
        line.Phone.Handler.OnConferenceEvent(line.Id, confEvent, participant);
    }

    #endregion

    #region Calls

    /// <summary>
    /// Dials from a logged-in line: a number logged in here rings there; any other answers.
    /// </summary>
    private static void Dial(Line from, string number)
    {
        var call = new Call { Id = NewId(), PeerNumber = number };
        from.Call = call;
        Status(from, TOK_LineStatus.TOK_LINE_STATUS_DIALING);
        Line to;
        if (!LoggedIn.TryGetValue(number, out to))
        {
            Connect(from);
            return;
        }
        if (to.Call != null)
        {
            End(from, TOK_LineStatus.TOK_LINE_STATUS_BUSY);
            from.Phone.Handler.OnPlaceCallFailed(from.Id, TOK_PlaceCallStatus.TOK_PLACE_CALL_STATUS_BUSY);
            return;
        }
        call.Peer = to;
        to.Call = new Call { Id = call.Id, Peer = from, PeerNumber = from.Number, Incoming = true };
        Status(from, TOK_LineStatus.TOK_LINE_STATUS_RINGBACK);
        Status(to, TOK_LineStatus.TOK_LINE_STATUS_INCOMING);
        fixed (char* toNumber = to.Number, fromNumber = from.Number, name = "")
            to.Phone.Handler.OnIncomingCall(to.Id, toNumber, PhoneId.TOK_PHONE_ID_NONE, fromNumber, name, fromNumber);
    }

    private static void Connect(Line line)
    {
        foreach (var end in new[] { line, line.Call.Peer }.Where(e => e != null))
        {
            end.Call.Connected = true;
            Status(end, TOK_LineStatus.TOK_LINE_STATUS_CONNECTED);
            CallingId(end, end.Call.PeerNumber);
            end.Phone.Handler.OnCallQualityChange(end.Id, CallQuality);
        }
    }

    /// <summary>
    /// Ends one end's call, reporting the status it ends with and then idle.
    /// </summary>
    private static void End(Line line, TOK_LineStatus status)
    {
        StopRecording(line);
        line.Call = null;
        line.Conference = null;
        Status(line, status);
        Status(line, TOK_LineStatus.TOK_LINE_STATUS_IDLE);
    }

    private static void HangUp(Line line)
    {
        var peer = line.Call?.Peer;
        if (line.Call != null)
            End(line, TOK_LineStatus.TOK_LINE_STATUS_DISCONNECTED);
        if (peer != null)
            End(peer, TOK_LineStatus.TOK_LINE_STATUS_DISCONNECTED);
    }

    /// <summary>
    /// Changes the status of a connected call at both ends.
    /// </summary>
    private static void BothEnds(Line line, TOK_LineStatus here, TOK_LineStatus there)
    {
        Status(line, here);
        if (line.Call.Peer != null)
            Status(line.Call.Peer, there);
    }

    private static void StopRecording(Line line)
    {
        line.Recording?.Dispose();
        line.Recording = null;
    }

    /// <summary>
    /// Frees a line: its call ends at both ends and its number is logged out.
    /// </summary>
    private static void Release(Line line)
    {
        HangUp(line);
        LoggedIn.Remove(line.Number);
        line.Number = null;
        line.Credentials = null;
        State(line.Phone);
    }

    #endregion

    #region Softphone and audio

    public static TOK_ErrorCode tok_CreateSoftphone(SoftphoneImpl* impl)
    {
        lock (Sync)
        {
            var phone = new Phone { Impl = impl };
            phone.Lines = new[] { LineId.TOK_LINE_LINE1, LineId.TOK_LINE_LINE2 }.Select(id => new Line { Phone = phone, Id = id }).ToArray();
            impl->Softphone = (IntPtr)(++_lastId);
            Phones[impl->Softphone] = phone;
            return TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS;
        }
    }

    public static TOK_ErrorCode tok_DestroySoftphone(SoftphoneImpl* impl)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            foreach (var line in phone.Lines.Where(l => l.Number != null))
            {
                // Only the other ends hear of it.
                var peer = line.Call?.Peer;
                StopRecording(line);
                if (peer != null)
                    End(peer, TOK_LineStatus.TOK_LINE_STATUS_DISCONNECTED);
                LoggedIn.Remove(line.Number);
            }
            foreach (var text in phone.Texts.Values)
                Marshal.FreeHGlobal(text);
            Phones.Remove(impl->Softphone);
            impl->Softphone = IntPtr.Zero;
        });
    }

    public static void tok_InitWaveAudio(int mixerIn, int mixerOut, int waveIn, int waveOut)
    {
        lock (Sync)
        {
            _mixerIn = mixerIn;
            _mixerOut = mixerOut;
            tok_InitWaveAudioEx(waveIn, waveOut);
        }
    }

    public static void tok_InitWaveAudioEx(int waveIn, int waveOut)
    {
        lock (Sync)
        {
            _waveIn = waveIn;
            _waveOut = waveOut;
        }
    }

    /// <summary>
    /// The system's default devices (the wave mapper, -1).
    /// </summary>
    public static void tok_InitWaveAudioDefaults()
    {
        tok_InitWaveAudio(-1, -1, -1, -1);
    }

    public static TOK_ErrorCode tok_CreateAudio(SoftphoneImpl* impl)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            if (phone.Audio)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "The audio is already created.");
            phone.Audio = true;
        });
    }

    public static TOK_ErrorCode tok_DestroyAudio(SoftphoneImpl* impl)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            if (!phone.Audio)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "There is no audio to destroy.");
            phone.Audio = false;
        });
    }

    public static TOK_ErrorCode tok_SetSampleRate(SoftphoneImpl* impl, TOK_SampleRate sampleRate)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => { Defined(sampleRate); phone.SampleRate = sampleRate; });
    }

    public static TOK_ErrorCode tok_SetEchoMode(SoftphoneImpl* impl, TOK_EchoMode echoMode)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => { Defined(echoMode); phone.EchoMode = echoMode; });
    }

    public static TOK_ErrorCode tok_SetEncodingMode(SoftphoneImpl* impl, TOK_EncodingMode encodingMode)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => { Defined(encodingMode); phone.EncodingMode = encodingMode; });
    }

    public static TOK_ErrorCode tok_SetMobileAecMode(SoftphoneImpl* impl, TOK_MobileAecMode mode)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => { Defined(mode); phone.AecMode = mode; });
    }

    /// <summary>
    /// A new network makes every logged-in number reconnect.
    /// </summary>
    public static TOK_ErrorCode tok_SetMobileNetwork(SoftphoneImpl* impl, TOK_MobileNetworkType type)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            Defined(type);
            if (phone.Network == type)
                return;
            phone.Network = type;
            foreach (var line in phone.Lines.Where(l => l.Number != null))
                fixed (char* number = line.Number)
                    phone.Handler.OnReconnect(number);
        });
    }

    public static int tok_GetOutputVolume(SoftphoneImpl* impl) => Run(impl, LineId.TOK_LINE_NONE, phone => phone.OutputVolume, 0);

    public static int tok_GetInputVolume(SoftphoneImpl* impl) => Run(impl, LineId.TOK_LINE_NONE, phone => phone.InputVolume, 0);

    public static bool tok_GetOutputMuted(SoftphoneImpl* impl) => Run(impl, LineId.TOK_LINE_NONE, phone => phone.OutputMuted, false);

    public static TOK_ErrorCode tok_SetOutputVolume(SoftphoneImpl* impl, int volume)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => phone.OutputVolume = Volume(volume));
    }

    public static TOK_ErrorCode tok_SetInputVolume(SoftphoneImpl* impl, int volume)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => phone.InputVolume = Volume(volume));
    }

    public static TOK_ErrorCode tok_SetOutputMuted(SoftphoneImpl* impl, bool muted)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone => phone.OutputMuted = muted);
    }

    private static int Volume(int volume)
    {
        if (volume < Softphone.MinVolume || volume > Softphone.MaxVolume)
            Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "The volume must be from " + Softphone.MinVolume + " to " + Softphone.MaxVolume + ".");
        return volume;
    }

    public static TOK_ErrorCode tok_SetProxyInfo(SoftphoneImpl* impl, TOK_ProxyType proxyType, char* proxyHost, ushort proxyPort, TOK_SocksProxyVersion socksVersion)
    {
        string host = Str(proxyHost);
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            Defined(proxyType);
            if (proxyType != TOK_ProxyType.TOK_PROXY_TYPE_NONE && (string.IsNullOrEmpty(host) || proxyPort == 0))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "A proxy needs a host and a port.");
            if (proxyType == TOK_ProxyType.TOK_PROXY_TYPE_SOCKS)
                Defined(socksVersion);
            (phone.ProxyType, phone.ProxyHost, phone.ProxyPort, phone.SocksVersion) = (proxyType, host, proxyPort, socksVersion);
        });
    }

    public static void tok_SetProxyLogin(SoftphoneImpl* impl, char* proxyUser, char* proxyPassword, char* proxyDomain)
    {
        var login = new[] { Str(proxyUser), Str(proxyPassword), Str(proxyDomain) };
        Run(impl, LineId.TOK_LINE_NONE, phone => phone.ProxyLogin = login);
    }

    public static void tok_EnableTrace(SoftphoneImpl* impl, char* traceString)
    {
        string trace = Str(traceString);
        Run(impl, LineId.TOK_LINE_NONE, phone => phone.Trace = trace);
    }

    public static char* tok_GetVersion(SoftphoneImpl* impl)
    {
        return Text(impl, LineId.TOK_LINE_NONE, "version", phone => Version);
    }

    public static char* tok_GetLastError(SoftphoneImpl* impl, int line)
    {
        return Text(impl, line, "error", phone => phone.Errors.GetValueOrDefault(line));
    }

    #endregion

    #region Login

    /// <summary>
    /// Logs a number in on a free line; the same number on another softphone is forced out.
    /// </summary>
    public static TOK_ErrorCode tok_Login(SoftphoneImpl* impl, TOK_LoginMethod loginMethod, char* serverAddr, uint reserved,
        TOK_MobileNetworkType networkType, char* phoneNumber, char* accessToken, char* appVersion, char* appPlatform,
        char* osVersion, char* deviceId)
    {
        var servers = (Str(serverAddr) ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string number = Str(phoneNumber), credentials = Str(accessToken);
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            Defined(loginMethod);
            Defined(networkType);
            if (servers.Length == 0)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "No server address was given.");
            if (!Dialable(number))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not a phone number: " + number);
            if (string.IsNullOrEmpty(credentials))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_AUTHENTICATION_FAILED, "No password or access token was given.");
            if (phone.Lines.Any(l => l.Number == number))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, number + " is already logged in.");
            var line = phone.Lines.FirstOrDefault(l => l.Number == null);
            if (line == null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NO_FREE_LINE, "Both lines are in use.");
            Line other;
            if (LoggedIn.TryGetValue(number, out other))
            {
                fixed (char* forced = number)
                    other.Phone.Handler.OnForceLogout(forced);
                Release(other);
            }
            (line.Number, line.Credentials, line.Method) = (number, credentials, loginMethod);
            phone.Network = networkType;
            LoggedIn[number] = line;
            ServerAddresses(phone, servers);
            State(phone);
        });
    }

    public static TOK_ErrorCode tok_UpdateLoginCredentials(SoftphoneImpl* impl, char* phoneNumber, TOK_LoginMethod loginMethod, char* accessToken)
    {
        string number = Str(phoneNumber), credentials = Str(accessToken);
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            Defined(loginMethod);
            var line = phone.Lines.FirstOrDefault(l => l.Number != null && l.Number == number);
            if (line == null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, number + " is not logged in.");
            if (string.IsNullOrEmpty(credentials))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_AUTHENTICATION_FAILED, "No password or access token was given.");
            (line.Credentials, line.Method) = (credentials, loginMethod);
            fixed (char* updated = number)
                phone.Handler.OnDataUpdate(updated, TOK_DataUpdateType.TOK_DATA_UPDATE_TYPE_CREDENTIALS);
        });
    }

    public static TOK_ErrorCode tok_Logout(SoftphoneImpl* impl, char* phoneNumber)
    {
        string number = Str(phoneNumber);
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            var line = phone.Lines.FirstOrDefault(l => l.Number != null && l.Number == number);
            if (line == null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, number + " is not logged in.");
            Release(line);
        });
    }

    public static TOK_ErrorCode tok_LogoutAll(SoftphoneImpl* impl)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            foreach (var line in phone.Lines.Where(l => l.Number != null))
                Release(line);
        });
    }

    public static TOK_ErrorCode tok_FreeLine(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone => Release(LoggedInLine(phone, line)));
    }

    public static TOK_ErrorCode tok_KeepAlive(SoftphoneImpl* impl)
    {
        return Run(impl, LineId.TOK_LINE_NONE, phone =>
        {
            if (phone.Lines.All(l => l.Number == null))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, "No number is logged in.");
        });
    }

    public static int tok_GetLine(SoftphoneImpl* impl, char* phoneNumber)
    {
        string number = Str(phoneNumber);
        return Run(impl, LineId.TOK_LINE_NONE, phone => phone.Lines.FirstOrDefault(l => l.Number != null && l.Number == number)?.Id ?? LineId.TOK_LINE_NONE, LineId.TOK_LINE_NONE);
    }

    #endregion

    #region Calling

    public static TOK_ErrorCode tok_PlaceCallEx(SoftphoneImpl* impl, int line, char* stringToCall)
    {
        string number = Str(stringToCall);
        return Run(impl, line, phone =>
        {
            var from = LoggedInLine(phone, line);
            if (from.Call != null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "Line " + line + " is in a call.");
            if (!Dialable(number))
            {
                phone.Handler.OnPlaceCallFailed(line, TOK_PlaceCallStatus.TOK_PLACE_CALL_STATUS_INVALID_NUMBER);
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not a number to call: " + number);
            }
            Dial(from, number);
        });
    }

    public static TOK_ErrorCode tok_Accept(SoftphoneImpl* impl, int line) => Answer(impl, line);

    public static TOK_ErrorCode tok_Answer(SoftphoneImpl* impl, int line) => Answer(impl, line);

    private static TOK_ErrorCode Answer(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            var to = LineOf(phone, line);
            if (to.Call == null || !to.Call.Incoming || to.Call.Connected)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "No call is ringing on line " + line + ".");
            Connect(to);
        });
    }

    public static TOK_ErrorCode tok_Hangup(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            var here = LineOf(phone, line);
            if (here.Call == null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "There is no call on line " + line + ".");
            HangUp(here);
        });
    }

    /// <summary>
    /// Turns a ringing call away: the caller hears busy, or with TOK_REJECT_TREATMENT_FORWARD
    /// is sent on to the number in forwardInfo.
    /// </summary>
    public static TOK_ErrorCode tok_Reject(SoftphoneImpl* impl, int line, TOK_RejectTreatment treatment, char* forwardInfo)
    {
        string forward = Str(forwardInfo);
        return Run(impl, line, phone =>
        {
            Defined(treatment);
            var here = LineOf(phone, line);
            if (here.Call == null || !here.Call.Incoming || here.Call.Connected)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "No call is ringing on line " + line + ".");
            bool forwarding = treatment == TOK_RejectTreatment.TOK_REJECT_TREATMENT_FORWARD;
            if (forwarding && !Dialable(forward))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not a number to forward to: " + forward);
            var caller = here.Call.Peer;
            End(here, TOK_LineStatus.TOK_LINE_STATUS_REJECTED);
            if (forwarding)
                Dial(caller, forward);
            else
                End(caller, TOK_LineStatus.TOK_LINE_STATUS_BUSY);
        });
    }

    /// <summary>
    /// Hands the other party on to the destination and leaves the call.
    /// </summary>
    public static TOK_ErrorCode tok_Transfer(SoftphoneImpl* impl, int line, char* destination)
    {
        string number = Str(destination);
        return Run(impl, line, phone =>
        {
            var here = Connected(phone, line);
            if (!Dialable(number))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not a number to transfer to: " + number);
            var peer = here.Call.Peer;
            End(here, TOK_LineStatus.TOK_LINE_STATUS_TRANSFERRED);
            if (peer != null)
            {
                Status(peer, TOK_LineStatus.TOK_LINE_STATUS_TRANSFERRED);
                Dial(peer, number);
            }
        });
    }

    public static TOK_ErrorCode tok_SendDtmf(SoftphoneImpl* impl, int line, char* dtmf)
    {
        string digits = Str(dtmf);
        return Run(impl, line, phone =>
        {
            var here = Connected(phone, line);
            if (string.IsNullOrEmpty(digits) || digits.Any(d => DtmfDigits.IndexOf(d) < 0))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "Not DTMF digits: " + digits);
            var peer = here.Call.Peer;
            if (peer != null)
                foreach (char digit in digits)
                    peer.Phone.Handler.OnIncomingDtmf(peer.Id, (sbyte)digit);
        });
    }

    public static TOK_ErrorCode tok_Hold(SoftphoneImpl* impl, int line, bool onOff, TOK_HoldAction action, uint reserved)
    {
        return Run(impl, line, phone =>
        {
            Defined(action);
            var here = Connected(phone, line);
            if (onOff)
                BothEnds(here, TOK_LineStatus.TOK_LINE_STATUS_HOLD, TOK_LineStatus.TOK_LINE_STATUS_HELD);
            else
                BothEnds(here, TOK_LineStatus.TOK_LINE_STATUS_CONNECTED, TOK_LineStatus.TOK_LINE_STATUS_CONNECTED);
        });
    }

    public static TOK_ErrorCode tok_Mute(SoftphoneImpl* impl, int line, bool onOff)
    {
        return Run(impl, line, phone =>
        {
            var here = Connected(phone, line);
            if (onOff)
                BothEnds(here, TOK_LineStatus.TOK_LINE_STATUS_MUTED, TOK_LineStatus.TOK_LINE_STATUS_REMOTE_MUTED);
            else
                BothEnds(here, TOK_LineStatus.TOK_LINE_STATUS_CONNECTED, TOK_LineStatus.TOK_LINE_STATUS_CONNECTED);
        });
    }

    public static char* tok_GetCallId(SoftphoneImpl* impl, int line)
    {
        return Text(impl, line, "call", phone => LineOf(phone, line).Call?.Id);
    }

    #endregion

    #region Conference

    /// <summary>
    /// Makes the connected call a conference: participant 1 is this line's number, 2 the other
    /// party's.
    /// </summary>
    public static TOK_ErrorCode tok_CreateConference(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            var here = Connected(phone, line);
            if (here.Conference != null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "A conference is already held on line " + line + ".");
            here.Conference = new Conference
            {
                Number = (ConferenceNumberBase + ++_lastId).ToString(),
                StartTime = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            here.Conference.Participants[1] = here.Number;
            here.Conference.Participants[2] = here.Call.PeerNumber;
            ConferenceEvent(here, TOK_ConfEvent.TOK_CONF_EVENT_CREATED, 0);
            foreach (var id in here.Conference.Participants.Keys)
                ConferenceEvent(here, TOK_ConfEvent.TOK_CONF_EVENT_PARTICIPANT_ADDED, id);
        });
    }

    public static TOK_ErrorCode tok_TerminateConference(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            ConferenceOf(phone, line);
            var here = LineOf(phone, line);
            here.Conference = null;
            ConferenceEvent(here, TOK_ConfEvent.TOK_CONF_EVENT_TERMINATED, 0);
        });
    }

    public static char* tok_GetConferenceNumber(SoftphoneImpl* impl, int line)
    {
        return Text(impl, line, "conference", phone => ConferenceOf(phone, line).Number);
    }

    public static uint tok_GetConferenceStartTime(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone => ConferenceOf(phone, line).StartTime, 0u);
    }

    /// <summary>
    /// Reports each participant again as added.
    /// </summary>
    public static TOK_ErrorCode tok_GetConfParticipants(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            foreach (var id in ConferenceOf(phone, line).Participants.Keys.ToList())
                ConferenceEvent(LineOf(phone, line), TOK_ConfEvent.TOK_CONF_EVENT_PARTICIPANT_ADDED, id);
        });
    }

    public static char* tok_GetConfParticipantCallerId(SoftphoneImpl* impl, int line, uint participantId)
    {
        return Text(impl, line, "participant", phone =>
        {
            string caller;
            if (!ConferenceOf(phone, line).Participants.TryGetValue(participantId, out caller))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_FOUND, "No participant " + participantId + " on line " + line + ".");
            return caller;
        });
    }

    public static TOK_ErrorCode tok_RemoveConfParticipant(SoftphoneImpl* impl, int line, uint participantId)
    {
        return Run(impl, line, phone =>
        {
            if (!ConferenceOf(phone, line).Participants.Remove(participantId))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_NOT_FOUND, "No participant " + participantId + " on line " + line + ".");
            ConferenceEvent(LineOf(phone, line), TOK_ConfEvent.TOK_CONF_EVENT_PARTICIPANT_REMOVED, participantId);
        });
    }

    #endregion

    #region Recording

    /// <summary>
    /// Records the connected call into a WAV file at the softphone's sample rate until stopped
    /// or hung up; with no audio here, the recording holds no samples.
    /// </summary>
    public static TOK_ErrorCode tok_RecordCall(SoftphoneImpl* impl, int line, char* fileName)
    {
        string file = Str(fileName);
        return Run(impl, line, phone =>
        {
            var here = Connected(phone, line);
            if (here.Recording != null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "Line " + line + " is already recording.");
            if (string.IsNullOrEmpty(file))
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, "No file name was given.");
            try
            {
                here.Recording = File.Create(file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_FAILURE, e.Message);
            }
            int rate = (int)phone.SampleRate;
            using (var header = new BinaryWriter(here.Recording, Encoding.ASCII, true))
            {
                header.Write(Encoding.ASCII.GetBytes("RIFF"));
                header.Write(36);
                header.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                header.Write(16);
                header.Write((short)1);
                header.Write((short)1);
                header.Write(rate);
                header.Write(rate * 2);
                header.Write((short)2);
                header.Write((short)16);
                header.Write(Encoding.ASCII.GetBytes("data"));
                header.Write(0);
            }
            here.Recording.Flush();
        });
    }

    public static TOK_ErrorCode tok_StopRecordCall(SoftphoneImpl* impl, int line)
    {
        return Run(impl, line, phone =>
        {
            var here = LineOf(phone, line);
            if (here.Recording == null)
                Refuse(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, "Line " + line + " is not recording.");
            StopRecording(here);
        });
    }

    #endregion
}
