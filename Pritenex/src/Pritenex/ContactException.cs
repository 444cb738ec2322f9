/*
 * Static holder for the Severity enum that IContactsHandler.ContactsSyncFailure takes.
 */
namespace Pritenex
{
    public static class ContactException
    {
        public enum Severity
        {
            PermanentFailure,
            Failure,
            DuplicateFailure,
            Warning,
        }
    }
}
