/*
 * Declares the callbacks through which native code reports softphone events. Softphone implements
 * each member explicitly, copying pointed-to strings into managed strings before any subscriber
 * runs. SoftphoneImpl keeps the implementing object reachable from unmanaged memory through a
 * GCHandle.
 */
using System;

namespace Pritenex.Softphone.Internal
{
    /// <summary>
    /// The native softphone engine's callbacks, reached through the handler that SoftphoneImpl
    /// holds. Strings arrive as null-terminated UTF-16 and are valid only during the call.
    /// </summary>
    internal unsafe interface ISoftphoneHandler
    {
        void OnReconnect(char* phoneNumber);
        void OnCallQualityChange(int line, int qualityValue);
        void OnCallingIdUpdate(int line, int phoneId, char* number, char* name);
        void OnIncomingCall(int line, char* toNumber, int fromPhoneId, char* fromNumber, char* fromName, char* fromDisplayName);
        void OnIncomingDtmf(int line, sbyte dtmfDigit);
        /// <summary>
        /// The global:: qualifier names the root-namespace enum, a separate type from the
        /// Pritenex.Softphone enum of the same name that the public events carry.
        /// </summary>
        void OnLineStatusChange(int line, global::TOK_LineStatus statusCode);
        void OnForceLogout(char* phoneNumber);
        void OnDataUpdate(char* phoneNumber, global::TOK_DataUpdateType type);
        void OnPlaceCallFailed(int line, global::TOK_PlaceCallStatus errorCode);
        /// <summary>
        /// addrCount is the number of string pointers in addrList, and Softphone reads exactly that
        /// many entries into a new array.
        /// </summary>
        void OnServerAddrUpdate(char** addrList, uint addrCount);
        void OnStateChange(global::TOK_State stateCode);
        void OnConferenceEvent(int line, global::TOK_ConfEvent confEvent, uint participantId);
        void OnSmsMsgDeleted(char* phoneNumber, int messageId);
        void OnSmsMsgRead(char* phoneNumber, int messageId);
        void OnVmMsgDeleted(char* phoneNumber, int messageId);
        void OnVmMsgRead(char* phoneNumber, int messageId);
    }
}
