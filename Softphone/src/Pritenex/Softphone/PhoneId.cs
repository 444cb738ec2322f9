/*
 * Defines -1 as the phone identifier value meaning none.
 */
namespace Pritenex.Softphone
{
    public static class PhoneId
    {
        public static int TOK_PHONE_ID_NONE = -1;
    }
}
