/*
 * Services passed a source: NewContact returns an IContactOutput for it, and ContactsChanged or
 * ContactsSyncFailure, with a ContactException.Severity, report about it.
 */
using System;

namespace Pritenex
{
    public interface IContactsHandler
    {
        bool IsNetworkAvailable { get; }
        string ImageCacheDirectory { get; }

        IContactOutput NewContact(IContactsSource source);
        string PrettyPrintTelephoneNumber(string number);      

        void ContactsChanged(IContactsSource source);
        void ContactsSyncFailure(IContactsSource source, Exception ex, ContactException.Severity severity);
    }
}
