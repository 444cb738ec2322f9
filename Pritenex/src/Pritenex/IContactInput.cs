/*
 * Read-only contact fields given to IContactsSource.CreateContact; unlike IContactOutput it has no
 * key, organization, SMS number, image path, email addresses or categories.
 */
namespace Pritenex
{
    public interface IContactInput
    {
        string FirstName { get; }
        string LastName { get; }
        string FullName { get; }
        string JobTitle { get; }
        string Address { get; }
        string Notes { get; }
        string HomeTelephoneNumber { get; }
        string MobileTelephoneNumber { get; }
        string BusinessTelephoneNumber { get; }
        string OtherTelephoneNumber { get; }
        string DefaultTelephoneNumber { get; }
    }
}
