/*
 * Holds shared numeric limits as public static int fields that the static constructor sets before
 * any of them is first read, so callers read them by name instead of repeating the numbers.
 */
namespace Pritenex.Softphone
{
    public static class Limits
    {
        public static int TOK_MAX_FORWARDS;
        public static int TOK_MAX_PRESENCE_MSG_LEN;
        public static int TOK_CONTACT_NAME_LENGTH;
        public static int TOK_MAX_NAME_LENGTH;
        public static int TOK_MAX_PHONE_DIGITS;
        public static int TOK_MAX_PHONE_NAME_LENGTH;
        public static int TOK_MAX_DEVICE_ID_LENGTH;
        public static int TOK_MAX_SHORT_MESSAGE_LENGTH;
        public static int TOK_MAX_MIME_TYPE_LENGTH;
        public static int TOK_MAX_MMS_ATTACHMENT_NAME_LENGTH;
        public static int TOK_MAX_SEARCH_RESULT;

        /// <summary>
        /// The runtime runs this once, before the first access to any field; no value depends on
        /// another, so the order of assignments does not matter.
        /// </summary>
        static Limits()
        {
            TOK_MAX_SEARCH_RESULT = 20;
            TOK_MAX_MMS_ATTACHMENT_NAME_LENGTH = 256;
            TOK_MAX_MIME_TYPE_LENGTH = 256;
            TOK_MAX_SHORT_MESSAGE_LENGTH = 4000;
            TOK_MAX_DEVICE_ID_LENGTH = 40;
            TOK_MAX_PHONE_NAME_LENGTH = 15;
            TOK_MAX_PHONE_DIGITS = 64;
            TOK_MAX_NAME_LENGTH = 50;
            TOK_CONTACT_NAME_LENGTH = 20;
            TOK_MAX_PRESENCE_MSG_LEN = 64;
            TOK_MAX_FORWARDS = 6;
        }
    }
}
