/*
 * Contact record with setters only: IContactsHandler.NewContact supplies one for a given source,
 * and IContactsSource.GetLatest returns collections of them. Because no getter exists, code that
 * fills one in cannot read its values back through this interface.
 */
using System.ComponentModel;

namespace Pritenex
{
    public interface IContactOutput : INotifyPropertyChanged
    {
        string Key { set; }
        string FirstName { set; }
        string LastName { set; }
        string FullName { set; }
        string JobTitle { set; }
        string Organization { set; }
        string Address { set; }
        string Notes { set; }

        string HomeTelephoneNumber { set; }
        string MobileTelephoneNumber { set; }
        string BusinessTelephoneNumber { set; }
        string OtherTelephoneNumber { set; }

        string DefaultTelephoneNumber { set; }
        string DefaultSMSNumber { set; }

        string ImagePath { set; }

        /// <summary>
        /// Email addresses and categories are added one value per call rather than assigned through
        /// a setter like the other fields.
        /// </summary>
        void AddEmailAddress(string address);
        void AddCategory(string category);
        void Commit();

    }
}
