// Stand-in for the native softphone engine's enums (global, as the engine's header declares
// them): the members that the wrapper names and those that the engine stand-in (Native.cs)
// reports. The enums that only the engine's events carry are internal, so that a caller's plain
// name means the wrapper's enum of the same name that Softphone's events carry.

public enum TOK_ErrorCode
{
    TOK_ERROR_CODE_SUCCESS = 0,
    TOK_ERROR_CODE_FAILURE = 1,
    TOK_ERROR_CODE_INVALID_ARGUMENT = 2,
    TOK_ERROR_CODE_INVALID_LINE = 3,
    TOK_ERROR_CODE_INVALID_STATE = 4,
    TOK_ERROR_CODE_NOT_LOGGED_IN = 5,
    TOK_ERROR_CODE_NO_FREE_LINE = 6,
    TOK_ERROR_CODE_AUTHENTICATION_FAILED = 7,
    TOK_ERROR_CODE_NOT_FOUND = 8,
    TOK_ERROR_CODE_NO_SOFTPHONE = 9
}

public enum TOK_LoginMethod
{
    TOK_LOGIN_METHOD_PASSWORD_HASH = 0,
    TOK_LOGIN_METHOD_ACCESS_TOKEN = 1
}

public enum TOK_MobileNetworkType
{
    TOK_NETWORK_TYPE_WIFI = 0,
    TOK_NETWORK_TYPE_CELLULAR = 1
}

public enum TOK_HoldAction
{
    TOK_HOLD_ACTION_NORMAL = 0
}

public enum TOK_RejectTreatment
{
    TOK_REJECT_TREATMENT_BUSY = 0,
    TOK_REJECT_TREATMENT_FORWARD = 1
}

public enum TOK_ProxyType
{
    TOK_PROXY_TYPE_NONE = 0,
    TOK_PROXY_TYPE_HTTP = 1,
    TOK_PROXY_TYPE_SOCKS = 2
}

public enum TOK_SocksProxyVersion
{
    TOK_SOCKS_PROXY_VERSION_4 = 4,
    TOK_SOCKS_PROXY_VERSION_5 = 5
}

public enum TOK_SampleRate
{
    TOK_SAMPLE_RATE_8000 = 8000,
    TOK_SAMPLE_RATE_16000 = 16000,
    TOK_SAMPLE_RATE_48000 = 48000
}

public enum TOK_EchoMode
{
    TOK_ECHO_MODE_OFF = 0,
    TOK_ECHO_MODE_ON = 1
}

public enum TOK_EncodingMode
{
    TOK_ENCODING_MODE_NARROWBAND = 0,
    TOK_ENCODING_MODE_WIDEBAND = 1
}

public enum TOK_MobileAecMode
{
    TOK_MOBILE_AEC_MODE_OFF = 0,
    TOK_MOBILE_AEC_MODE_ON = 1
}

internal enum TOK_LineStatus
{
    TOK_LINE_STATUS_IDLE = 0,
    TOK_LINE_STATUS_DIALING = 1,
    TOK_LINE_STATUS_RINGBACK = 2,
    TOK_LINE_STATUS_INCOMING = 3,
    TOK_LINE_STATUS_CONNECTED = 4,
    TOK_LINE_STATUS_HOLD = 5,
    TOK_LINE_STATUS_HELD = 6,
    TOK_LINE_STATUS_MUTED = 7,
    TOK_LINE_STATUS_REMOTE_MUTED = 8,
    TOK_LINE_STATUS_TRANSFERRED = 9,
    TOK_LINE_STATUS_REJECTED = 10,
    TOK_LINE_STATUS_BUSY = 11,
    TOK_LINE_STATUS_DISCONNECTED = 12
}

internal enum TOK_DataUpdateType
{
    TOK_DATA_UPDATE_TYPE_CREDENTIALS = 0
}

internal enum TOK_PlaceCallStatus
{
    TOK_PLACE_CALL_STATUS_INVALID_NUMBER = 1,
    TOK_PLACE_CALL_STATUS_BUSY = 2
}

internal enum TOK_State
{
    TOK_STATE_LOGGED_OUT = 0,
    TOK_STATE_LOGGED_IN = 1
}

internal enum TOK_ConfEvent
{
    TOK_CONF_EVENT_CREATED = 0,
    TOK_CONF_EVENT_PARTICIPANT_ADDED = 1,
    TOK_CONF_EVENT_PARTICIPANT_REMOVED = 2,
    TOK_CONF_EVENT_TERMINATED = 3
}
