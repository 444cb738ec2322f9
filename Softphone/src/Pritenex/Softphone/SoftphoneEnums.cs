namespace Pritenex.Softphone
{
    // The values that Softphone's events carry; each member has the value of the native
    // engine's member of the same name, which Softphone converts by number.

    public enum TOK_LineStatus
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

    public enum TOK_DataUpdateType
    {
        TOK_DATA_UPDATE_TYPE_CREDENTIALS = 0
    }

    public enum TOK_PlaceCallStatus
    {
        TOK_PLACE_CALL_STATUS_INVALID_NUMBER = 1,
        TOK_PLACE_CALL_STATUS_BUSY = 2
    }

    public enum TOK_State
    {
        TOK_STATE_LOGGED_OUT = 0,
        TOK_STATE_LOGGED_IN = 1
    }

    public enum TOK_ConfEvent
    {
        TOK_CONF_EVENT_CREATED = 0,
        TOK_CONF_EVENT_PARTICIPANT_ADDED = 1,
        TOK_CONF_EVENT_PARTICIPANT_REMOVED = 2,
        TOK_CONF_EVENT_TERMINATED = 3
    }
}
