/*
 * Wraps a native softphone engine behind a managed object. The constructor allocates an unmanaged
 * SoftphoneImpl block, initializes it with this instance as the callback handler, and passes it to
 * tok_CreateSoftphone. Each instance method then forwards to a Native function with that pointer;
 * input strings stay pinned in ScopedString wrappers for the length of the call, and returned
 * character pointers are copied into managed strings. Native notifications come in through the
 * explicit ISoftphoneHandler members, which convert pointers and native enums and raise the
 * matching public event. Cleanup clears the pointer before tearing down the native side, so a
 * later Dispose or the finalizer finds it null and does nothing.
 */
using Pritenex.Softphone.Internal;

using System;
using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;
namespace Pritenex.Softphone {
	public sealed unsafe class Softphone : ISoftphoneHandler, IDisposable {

		public delegate void CallQualityChangeHandler(Int32 line, Int32 qualityValue);
		public delegate void CallingIdUpdateHandler(Int32 line, Int32 phoneId, String number, String name);
		public delegate void ConferenceEventHandler(Int32 line, TOK_ConfEvent confEvent, UInt32 participantId);
		public delegate void DataUpdateHandler(String phoneNumber, TOK_DataUpdateType type);
		public delegate void ForceLogoutHandler(String phoneNumber);
		public delegate void IncomingCallHandler(Int32 line, String toNumber, Int32 fromPhoneId, String fromNumber, String fromName, String fromDisplayName);
		public delegate void IncomingDtmfHandler(Int32 line, [MarshalAs(UnmanagedType.U2)] Char dtmfDigit);
		public delegate void LineStatusChangeHandler(Int32 line, TOK_LineStatus statusCode);
		public delegate void MessageUpdateEventHandler(String phoneNumber, Int64 messageId);
		public delegate void PlaceCallFailedHandler(Int32 line, TOK_PlaceCallStatus errorCode);
		public delegate void ReconnectHandler(String phoneNumber);
		public delegate void ServerAddrUpdateHandler(String[] addresses);
		public delegate void StateChangeHandler(TOK_State stateCode);

		/// <summary>
		/// Public static fields spanning 0 to 100; the volume properties below forward their values
		/// to native code without clamping to this range.
		/// </summary>
		public static Int32 MinVolume = 0;
		public static Int32 MaxVolume = 100;

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose suppresses finalization; it
		/// still reaches Cleanup, so the native softphone and its unmanaged block are released
		/// either way.
		/// </summary>
		~Softphone() => DisposeCore();

		/// <summary>
		/// Sets up the native-side object with this instance as the engine's handler, and asks the
		/// engine for its softphone.
		/// </summary>
		public Softphone () {
			// AllocHGlobal returns uninitialized unmanaged memory that the GC never moves, so
			// native code can hold this address. Init must fill it before the pointer reaches
			// tok_CreateSoftphone on the next line.
			_impl = (SoftphoneImpl*)Marshal.AllocHGlobal (sizeof (SoftphoneImpl));
			_impl->Init (this);
			Native.tok_CreateSoftphone (_impl);
		}

		/// <summary>
		/// Static audio setup overloads that need no instance; they differ only in how many device
		/// indices they hand to the native side, and the parameterless one passes none.
		/// </summary>
		public static void InitWaveAudio (Int32 mixerIn, Int32 mixerOut, Int32 waveIn, Int32 waveOut) => Native.tok_InitWaveAudio (mixerIn, mixerOut, waveIn, waveOut);
		public static void InitWaveAudio (Int32 waveIn, Int32 waveOut) => Native.tok_InitWaveAudioEx (waveIn, waveOut);
		public static void InitWaveAudio () => Native.tok_InitWaveAudioDefaults ();

		public TOK_ErrorCode DestroyAudio () => Native.tok_DestroyAudio (_impl);
		public TOK_ErrorCode CreateAudio () => Native.tok_CreateAudio (_impl);
		/// <summary>
		/// new String(char*) copies up to the first null character, so the managed result does not
		/// depend on the native buffer afterwards; a null pointer gives String.Empty.
		/// </summary>
		public String GetLastError (Int32 line) => new String (Native.tok_GetLastError (_impl, line));

		/// <summary>
		/// Every Login overload ends here. Each using wrapper keeps its string's pointer valid
		/// until the block exits, which is after tok_Login returns.
		/// </summary>
		public TOK_ErrorCode Login (TOK_LoginMethod loginMethod, String serverAddr,
			TOK_MobileNetworkType networkType, String phoneNumber, String accessToken,
			String appVersion, String appPlatform, String osVersion, String deviceId) {
			using (var serverAddrWrapper = new ScopedString (serverAddr))
			using (var phoneNumberWrapper = new ScopedString (phoneNumber))
			using (var accessTokenWrapper = new ScopedString (accessToken))
			using (var appVersionWrapper = new ScopedString (appVersion))
			using (var appPlatformWrapper = new ScopedString (appPlatform))
			using (var osVersionWrapper = new ScopedString (osVersion))
			using (var deviceIdWrapper = new ScopedString (deviceId)) {
				return Native.tok_Login (_impl,
					loginMethod, serverAddrWrapper.ToPointer (), 0, networkType,
					phoneNumberWrapper.ToPointer (), accessTokenWrapper.ToPointer (),
					appVersionWrapper.ToPointer (), appPlatformWrapper.ToPointer (),
					osVersionWrapper.ToPointer (), deviceIdWrapper.ToPointer ());
			}
		}

		/// <summary>
		/// The password goes into the accessToken slot, paired with the password-hash login method.
		/// </summary>
		public TOK_ErrorCode Login (String serverAddr, TOK_MobileNetworkType networkType,
			String phoneNumber, String password, String appVersion,
			String appPlatform, String osVersion, String deviceId) {
			return Login (TOK_LoginMethod.TOK_LOGIN_METHOD_PASSWORD_HASH, serverAddr,
				networkType, phoneNumber, password, appVersion, appPlatform, osVersion, deviceId);
		}

		/// <summary>
		/// Same as the overload above, but with the network type fixed to Wi-Fi.
		/// </summary>
		public TOK_ErrorCode Login (String serverAddr, String phoneNumber, String password,
			String appVersion, String appPlatform, String osVersion, String deviceId) {
			return Login (TOK_LoginMethod.TOK_LOGIN_METHOD_PASSWORD_HASH, serverAddr,
					TOK_MobileNetworkType.TOK_NETWORK_TYPE_WIFI, phoneNumber, password, appVersion,
					appPlatform, osVersion, deviceId);
		}

		public TOK_ErrorCode Login (String serverAddr, TOK_MobileNetworkType networkType,
			String phoneNumber, String password, 
			String appVersion, String appPlatform, String osVersion) {

			// With no device id given, an empty string is sent instead; the next overload does the
			// same.
			var deviceId = String.Empty;
			return Login (TOK_LoginMethod.TOK_LOGIN_METHOD_PASSWORD_HASH, serverAddr, networkType, phoneNumber, password,
				appVersion, appPlatform, osVersion, deviceId);
		}

		public TOK_ErrorCode Login (String serverAddr, String phoneNumber, String password,
			String appVersion, String appPlatform, String osVersion) {

			var deviceId = String.Empty;
			return Login (TOK_LoginMethod.TOK_LOGIN_METHOD_PASSWORD_HASH, serverAddr,
				TOK_MobileNetworkType.TOK_NETWORK_TYPE_WIFI, phoneNumber, password,
				appVersion, appPlatform, osVersion, deviceId);
		}

		/// <summary>
		/// Both wrappers live until the native call returns, so declaring them in a different order
		/// does not matter.
		/// </summary>
		public TOK_ErrorCode UpdateLoginCredentials (String phoneNumber, TOK_LoginMethod loginMethod, String accessToken) {
			using (var accessTokenWrapper = new ScopedString (accessToken))
			using (var phoneNumberWrapper = new ScopedString (phoneNumber)) {
				return Native.tok_UpdateLoginCredentials (_impl, phoneNumberWrapper.ToPointer (),
					loginMethod, accessTokenWrapper.ToPointer ());
			}
		}

		/// <summary>
		/// After Cleanup, _impl is null, so logging out on a disposed instance returns success
		/// instead of handing a null pointer to native code.
		/// </summary>
		public TOK_ErrorCode Logout (String phoneNumber) {
			if (_impl == null) {
				return TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS;
			}
			using (var phoneNumberWrapper = new ScopedString (phoneNumber)) {
				return Native.tok_Logout (_impl, phoneNumberWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode LogoutAll () {
			// The field is read once into a local, so the null check and the native call use the
			// same pointer value.
			var p = _impl;
			if (p == null) {
				return TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS;
			}
			return Native.tok_LogoutAll (p);
		}

		public TOK_ErrorCode SetProxyInfo (TOK_ProxyType proxyType, String proxyHost, UInt16 proxyPort,
			TOK_SocksProxyVersion socksVersion) {
			using (var proxyHostWrapper = new ScopedString (proxyHost)) {
				return Native.tok_SetProxyInfo (_impl, proxyType, proxyHostWrapper.ToPointer (), proxyPort, socksVersion);
			}
		}

		public void SetProxyLogin (String proxyUser, String proxyPassword, String proxyDomain) {
			using (var proxyUserWrapper = new ScopedString (proxyUser))
			using (var proxyPasswordWrapper = new ScopedString (proxyPassword))
			using (var proxyDomainWrapper = new ScopedString (proxyDomain)) {
				Native.tok_SetProxyLogin (_impl, proxyUserWrapper.ToPointer (), proxyPasswordWrapper.ToPointer (), proxyDomainWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode KeepAlive () {
			return Native.tok_KeepAlive (_impl);
		}

		/// <summary>
		/// Returns the native line number for a phone number; the per-call methods below
		/// (PlaceCall, Answer, Hold and so on) take that number.
		/// </summary>
		public Int32 GetLine (String phoneNumber) {
			using (var phoneNumberWrapper = new ScopedString (phoneNumber)) {
				return Native.tok_GetLine (_impl, phoneNumberWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode FreeLine (Int32 line) => Native.tok_FreeLine (_impl, line);

		/// <summary>
		/// Calls the extended native place-call entry point, with the destination passed as a
		/// pinned string.
		/// </summary>
		public TOK_ErrorCode PlaceCall (Int32 line, String stringToCall) {
			using (var stringToCallWrapper = new ScopedString (stringToCall)) {
				return Native.tok_PlaceCallEx (_impl, line, stringToCallWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode Accept (Int32 line) => Native.tok_Accept (_impl, line);
		public TOK_ErrorCode Answer (Int32 line) => Native.tok_Answer (_impl, line);
		public TOK_ErrorCode Hangup (Int32 line) => Native.tok_Hangup (_impl, line);

		public TOK_ErrorCode Reject (Int32 line, TOK_RejectTreatment treatment, String forwardInfo) {
			using (var forwardInfoWrapper = new ScopedString (forwardInfo)) {
				return Native.tok_Reject (_impl, line, treatment, forwardInfoWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode Transfer (Int32 line, String destination) {
			using (var destinationWrapper = new ScopedString (destination)) {
				return Native.tok_Transfer (_impl, line, destinationWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode SendDtmf (Int32 line, String dtmf) {
			using (var dtmfWrapper = new ScopedString (dtmf)) {
				return Native.tok_SendDtmf (_impl, line, dtmfWrapper.ToPointer ());
			}
		}

		/// <summary>
		/// Always sends the normal hold action, so callers cannot choose another hold mode through
		/// this method.
		/// </summary>
		public TOK_ErrorCode Hold (Int32 line, Boolean onOff) => Native.tok_Hold (_impl, line, onOff, TOK_HoldAction.TOK_HOLD_ACTION_NORMAL, 0);
		public TOK_ErrorCode Mute (Int32 line, Boolean onOff) => Native.tok_Mute (_impl, line, onOff);

		public String GetCallId (Int32 line) => new String (Native.tok_GetCallId (_impl, line));

		public TOK_ErrorCode CreateConference (Int32 line) => Native.tok_CreateConference (_impl, line);
		public TOK_ErrorCode TerminateConference (Int32 line) => Native.tok_TerminateConference (_impl, line);

		public String GetConferenceNumber (Int32 line) => new String (Native.tok_GetConferenceNumber (_impl, line));
		public UInt32 GetConferenceStartTime (Int32 line) => Native.tok_GetConferenceStartTime (_impl, line);

		/// <summary>
		/// Returns only the native status code, not a participant list.
		/// </summary>
		public TOK_ErrorCode GetConfParticipants (Int32 line) => Native.tok_GetConfParticipants (_impl, line);
		public String GetConfParticipantCallerId (Int32 line, UInt32 participantId) => new String (Native.tok_GetConfParticipantCallerId (_impl, line, participantId));
		public TOK_ErrorCode RemoveConfParticipant (Int32 line, UInt32 participantId) => Native.tok_RemoveConfParticipant (_impl, line, participantId);

		public TOK_ErrorCode SetSampleRate (TOK_SampleRate sampleRate) => Native.tok_SetSampleRate (_impl, sampleRate);
		public TOK_ErrorCode SetEchoMode (TOK_EchoMode echoMode) => Native.tok_SetEchoMode (_impl, echoMode);
		public TOK_ErrorCode SetEncodingMode (TOK_EncodingMode encodingMode) => Native.tok_SetEncodingMode (_impl, encodingMode);
		public TOK_ErrorCode SetMobileAecMode (TOK_MobileAecMode mode) => Native.tok_SetMobileAecMode (_impl, mode);

		public TOK_ErrorCode SetMobileNetwork (TOK_MobileNetworkType type) => Native.tok_SetMobileNetwork (_impl, type);

		/// <summary>
		/// Each get and set is a native round trip; nothing is cached on the managed side.
		/// </summary>
		public Int32 OutputVolume { get => Native.tok_GetOutputVolume (_impl); set => Native.tok_SetOutputVolume (_impl, value); }
		public Boolean OutputMuted { get => Native.tok_GetOutputMuted (_impl); set => Native.tok_SetOutputMuted (_impl, value); }
		public Int32 InputVolume { get => Native.tok_GetInputVolume (_impl); set => Native.tok_SetInputVolume (_impl, value); }

		public TOK_ErrorCode RecordCall (Int32 line, String fileName) {
			using (var fileNameWrapper = new ScopedString (fileName)) {
				return Native.tok_RecordCall (_impl, line, fileNameWrapper.ToPointer ());
			}
		}

		public TOK_ErrorCode StopRecordCall (Int32 line) => Native.tok_StopRecordCall (_impl, line);

		public String GetVersion () => new String (Native.tok_GetVersion (_impl));

		public void EnableTrace (String traceString) {
			using (var traceStringWrapper = new ScopedString (traceString)) {
				Native.tok_EnableTrace (_impl, traceStringWrapper.ToPointer ());
			}
		}

		public event ReconnectHandler Reconnect;
		/// <summary>
		/// Each raise_ method copies the event into a local before checking it, so a handler that
		/// unsubscribes between the check and the call cannot turn the call into a null invocation.
		/// </summary>
		protected void raise_Reconnect (String phoneNumber) {
			var handler = Reconnect;
			if (handler != null) {
				handler (phoneNumber);
			}
		}
		public event CallQualityChangeHandler CallQualityChange;
		protected void raise_CallQualityChange (Int32 line, Int32 qualityValue) {
			var handler = CallQualityChange;
			if (handler != null) {
				handler (line, qualityValue);
			}
		}
		public event CallingIdUpdateHandler CallingIdUpdate;
		protected void raise_CallingIdUpdate (Int32 line, Int32 phoneId, String number, String name) {
			var handler = CallingIdUpdate;
			if (handler != null) {
				handler (line, phoneId, number, name);
			}
		}
		public event IncomingCallHandler IncomingCall;
		protected void raise_IncomingCall (Int32 line, String toNumber, Int32 fromPhoneId, String fromNumber, String fromName, String fromDisplayName) {
			var handler = IncomingCall;
			if (handler != null) {
				handler (line, toNumber, fromPhoneId, fromNumber, fromName, fromDisplayName);
			}
		}
		public event LineStatusChangeHandler LineStatusChange;
		protected void raise_LineStatusChange (Int32 line, TOK_LineStatus statusCode) {
			var handler = LineStatusChange;
			if (handler != null) {
				handler (line, statusCode);
			}
		}
		public event DataUpdateHandler DataUpdate;
		protected void raise_DataUpdate (String phoneNumber, TOK_DataUpdateType type) {
			var handler = DataUpdate;
			if (handler != null) {
				handler (phoneNumber, type);
			}
		}
		public event PlaceCallFailedHandler PlaceCallFailed;
		protected void raise_PlaceCallFailed (Int32 line, TOK_PlaceCallStatus errorCode) {
			var handler = PlaceCallFailed;
			if (handler != null) {
				handler (line, errorCode);
			}
		}
		public event ServerAddrUpdateHandler ServerAddrUpdate;
		protected void raise_ServerAddrUpdate (String[] addresses) {
			var handler = ServerAddrUpdate;
			if (handler != null) {
				handler (addresses);
			}
		}
		public event StateChangeHandler StateChange;
		protected void raise_StateChange (TOK_State stateCode) {
			var handler = StateChange;
			if (handler != null) {
				handler (stateCode);
			}
		}
		public event ForceLogoutHandler ForceLogout;
		protected void raise_ForceLogout (String phoneNumber) {
			var handler = ForceLogout;
			if (handler != null) {
				handler (phoneNumber);
			}
		}
		public event IncomingDtmfHandler IncomingDtmf;
		protected void raise_IncomingDtmf (Int32 line, [MarshalAs (UnmanagedType.U2)] Char dtmfDigit) {
			var handler = IncomingDtmf;
			if (handler != null) {
				handler (line, dtmfDigit);
			}
		}
		public event ConferenceEventHandler ConferenceEvent;
		protected void raise_ConferenceEvent (Int32 line, TOK_ConfEvent confEvent, UInt32 participantId) {
			var handler = ConferenceEvent;
			if (handler != null) {
				handler (line, confEvent, participantId);
			}
		}
		public event MessageUpdateEventHandler SmsMsgDeleted;
		protected void raise_SmsMsgDeleted (String phoneNumber, Int64 messageId) {
			var handler = SmsMsgDeleted;
			if (handler != null) {
				handler (phoneNumber, messageId);
			}
		}
		public event MessageUpdateEventHandler SmsMsgRead;
		protected void raise_SmsMsgRead (String phoneNumber, Int64 messageId) {
			var handler = SmsMsgRead;
			if (handler != null) {
				handler (phoneNumber, messageId);
			}
		}
		public event MessageUpdateEventHandler VmMsgDeleted;
		protected void raise_VmMsgDeleted (String phoneNumber, Int64 messageId) {
			var handler = VmMsgDeleted;
			if (handler != null) {
				handler (phoneNumber, messageId);
			}
		}
		public event MessageUpdateEventHandler VmMsgRead;
		protected void raise_VmMsgRead (String phoneNumber, Int64 messageId) {
			var handler = VmMsgRead;
			if (handler != null) {
				handler (phoneNumber, messageId);
			}
		}

		/// <summary>
		/// The native string is copied before the subscriber check, so it is converted even when
		/// nobody listens, and handlers get a managed string that stays valid after the native
		/// callback returns.
		/// </summary>
		protected void OnReconnect (Char* phoneNumber) {
			var phoneNumberString = new String (phoneNumber);
			var handler = Reconnect;
			if (handler != null) {
				handler (phoneNumberString);
			}
		}

		/// <summary>
		/// The explicit interface implementation keeps the pointer-based callback out of the public
		/// surface; the native side reaches it through the ISoftphoneHandler given to Init.
		/// </summary>
		void ISoftphoneHandler.OnReconnect (Char* phoneNumber) => OnReconnect (phoneNumber);

		protected void OnCallQualityChange (Int32 line, Int32 qualityValue) {
			var handler = CallQualityChange;
			if (handler != null) {
				handler (line, qualityValue);
			}
		}

		void ISoftphoneHandler.OnCallQualityChange (Int32 line, Int32 qualityValue) => OnCallQualityChange (line, qualityValue);

		/// <summary>
		/// Both strings are copied up front, and a null pointer becomes an empty string.
		/// </summary>
		protected void OnCallingIdUpdate (Int32 line, Int32 phoneId, Char* number,
			Char* name) {
			var numberString = new String (number);
			var nameString = new String (name);
			var handler = CallingIdUpdate;
			if (handler != null) {
				handler (line, phoneId, numberString, nameString);
			}
		}

		void ISoftphoneHandler.OnCallingIdUpdate (Int32 line, Int32 phoneId, Char* number,
			Char* name) => OnCallingIdUpdate (line, phoneId, number, name);

		/// <summary>
		/// All four native strings are copied before the event fires, so handlers may keep them
		/// after the callback returns.
		/// </summary>
		protected void OnIncomingCall (Int32 line, Char* toNumber, Int32 fromPhoneId, Char* fromNumber,
			Char* fromName, Char* fromDisplayName) {
			var toNumberString = new String (toNumber);
			var fromNumberString = new String (fromNumber);
			var fromNameString = new String (fromName);
			var fromDisplayNameString = new String (fromDisplayName);
			var handler = IncomingCall;
			if (handler != null) {
				handler (line, toNumberString, fromPhoneId, fromNumberString, fromNameString, fromDisplayNameString);
			}
		}

		void ISoftphoneHandler.OnIncomingCall (Int32 line, Char* toNumber, Int32 fromPhoneId, Char* fromNumber,
			Char* fromName, Char* fromDisplayName) => OnIncomingCall (line, toNumber, fromPhoneId, fromNumber,
				fromName, fromDisplayName);

		/// <summary>
		/// The native side sends the digit as a signed byte, and the event receives it as a Char.
		/// </summary>
		protected void OnIncomingDtmf (Int32 line, SByte dtmfDigit) {
			var handler = IncomingDtmf;
			if (handler != null) {
				handler (line, (Char)dtmfDigit);
			}
		}

		void ISoftphoneHandler.OnIncomingDtmf (Int32 line, SByte dtmfDigit) => OnIncomingDtmf (line, dtmfDigit);

		/// <summary>
		/// The native enum in the global namespace is cast to the managed TOK_LineStatus by numeric
		/// value, so the two enums must keep matching numbers. The same holds for the data-update,
		/// place-call, state and conference enums below.
		/// </summary>
		private void OnLineStatusChange (Int32 line, global::TOK_LineStatus statusCode) {
			var handler = LineStatusChange;
			if (handler != null) {
				handler (line, (TOK_LineStatus)statusCode);
			}
		}

		void ISoftphoneHandler.OnLineStatusChange (Int32 line, global::TOK_LineStatus statusCode) => OnLineStatusChange (line, statusCode);

		protected void OnForceLogout (Char* phoneNumber) {
			var phoneNumberString = new String (phoneNumber);
			var handler = ForceLogout;
			if (handler != null) {
				handler (phoneNumberString);
			}
		}

		void ISoftphoneHandler.OnForceLogout (Char* phoneNumber) => OnForceLogout (phoneNumber);

		/// <summary>
		/// Converts both the phone number pointer and the native update-type enum before raising
		/// DataUpdate.
		/// </summary>
		private void OnDataUpdate (Char* phoneNumber, global::TOK_DataUpdateType type) {
			var phoneNumberString = new String (phoneNumber);
			var handler = DataUpdate;
			if (handler != null) {
				handler (phoneNumberString, (TOK_DataUpdateType)type);
			}
		}

		void ISoftphoneHandler.OnDataUpdate (Char* phoneNumber, global::TOK_DataUpdateType type) => OnDataUpdate (phoneNumber, type);

		private void OnPlaceCallFailed (Int32 line, global::TOK_PlaceCallStatus errorCode) {
			var handler = PlaceCallFailed;
			if (handler != null) {
				handler (line, (TOK_PlaceCallStatus)errorCode);
			}
		}

		void ISoftphoneHandler.OnPlaceCallFailed (Int32 line, global::TOK_PlaceCallStatus errorCode) => OnPlaceCallFailed (line, errorCode);

		/// <summary>
		/// Copies a native array of addrCount string pointers into a managed array. For example, a
		/// count of 2 reads addrList[0] and addrList[1], and a count of 0 raises the event with an
		/// empty array. addrList must hold at least addrCount entries.
		/// </summary>
		protected void OnServerAddrUpdate (Char** addrList, UInt32 addrCount) {
			var addresses = new String[addrCount];
			uint index;
			for (index = 0; index < addrCount; ++index) {
				addresses[index] = new String (addrList[index]);
			}
			var handler = ServerAddrUpdate;
			if (handler != null) {
				handler (addresses);
			}
		}

		void ISoftphoneHandler.OnServerAddrUpdate (Char** addrList, UInt32 addrCount) => OnServerAddrUpdate (addrList, addrCount);

		private void OnStateChange (global::TOK_State stateCode) {
			var handler = StateChange;
			if (handler != null) {
				handler ((TOK_State)stateCode);
			}
		}

		void ISoftphoneHandler.OnStateChange (global::TOK_State stateCode) => OnStateChange (stateCode);

		/// <summary>
		/// The participant id passes through unchanged; only the event kind is converted from the
		/// native enum.
		/// </summary>
		private void OnConferenceEvent (Int32 line, global::TOK_ConfEvent confEvent, UInt32 participantId) {
			var handler = ConferenceEvent;
			if (handler != null) {
				handler (line, (TOK_ConfEvent)confEvent, participantId);
			}
		}

		void ISoftphoneHandler.OnConferenceEvent (Int32 line, global::TOK_ConfEvent confEvent, UInt32 participantId) => OnConferenceEvent (line, confEvent, participantId);

		/// <summary>
		/// The native message id is an Int32 and widens implicitly to the Int64 the event carries;
		/// the three methods that follow do the same.
		/// </summary>
		protected void OnSmsMsgDeleted (Char* phoneNumber, Int32 messageId) {
			var phoneNumberString = new String (phoneNumber);
			var handler = SmsMsgDeleted;
			if (handler != null) {
				handler (phoneNumberString, messageId);
			}
		}

		void ISoftphoneHandler.OnSmsMsgDeleted (Char* phoneNumber, Int32 messageId) => OnSmsMsgDeleted (phoneNumber, messageId);

		protected void OnSmsMsgRead (Char* phoneNumber, Int32 messageId) {
			var phoneNumberString = new String (phoneNumber);
			var handler = SmsMsgRead;
			if (handler != null) {
				handler (phoneNumberString, messageId);
			}
		}

		void ISoftphoneHandler.OnSmsMsgRead (Char* phoneNumber, Int32 messageId) => OnSmsMsgRead (phoneNumber, messageId);

		protected void OnVmMsgDeleted (Char* phoneNumber, Int32 messageId) {
			var phoneNumberString = new String (phoneNumber);
			var handler = VmMsgDeleted;
			if (handler != null) {
				handler (phoneNumberString, messageId);
			}
		}

		void ISoftphoneHandler.OnVmMsgDeleted (Char* phoneNumber, Int32 messageId) => OnVmMsgDeleted (phoneNumber, messageId);

		protected void OnVmMsgRead (Char* phoneNumber, Int32 messageId) {
			var phoneNumberString = new String (phoneNumber);
			var handler = VmMsgRead;
			if (handler != null) {
				handler (phoneNumberString, messageId);
			}
		}

		void ISoftphoneHandler.OnVmMsgRead (Char* phoneNumber, Int32 messageId) => OnVmMsgRead (phoneNumber, messageId);

		/// <summary>
		/// A thin helper that applies the same copy-to-managed rule as the callbacks: read up to
		/// the null character, with null giving an empty string.
		/// </summary>
		protected String AsString (Char* value) => new String (value);

		[HandleProcessCorruptedStateExceptions]
		protected void Dispose (Boolean disposing) {
			Cleanup ();
		}

		/// <summary>
		/// First the field is nulled, so guarded methods such as Logout see the instance as gone.
		/// Then the native softphone is destroyed while the block it was given is still valid, and
		/// only after that is the block disposed and freed. A second call reads null and skips all
		/// of this.
		/// </summary>
		void Cleanup () {
			var impl = _impl;
			if (impl != null) {
				_impl = null;
				Native.tok_DestroySoftphone (impl);
				impl->Dispose ();
				Marshal.FreeHGlobal ((IntPtr)impl);
			}
		}

		private void DisposeCore () => Cleanup ();

		public void Dispose () {
			Dispose (true);
			// Cleanup has already released everything, so the finalizer is suppressed to avoid a
			// redundant pass.
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Pointer to the unmanaged block shared with native code. It is set once in the
		/// constructor and is null after Cleanup.
		/// </summary>
		private SoftphoneImpl* _impl;
	}
}
