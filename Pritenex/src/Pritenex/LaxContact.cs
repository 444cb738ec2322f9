/*
 * Declares contacts: each contact has an ID, names, type, email, organization and a list of phone
 * entries that pair a usage with a number. IContacts exposes a Line2 list of contacts.
 */
using Pritenex.Internal;
using System;
using System.Collections.Generic;

namespace Pritenex
{
    public interface IContactPhone
    {
        string Usage { get; }
        string Number { get; }
    }

    /// <summary>
    /// A contact entry; Phone lists its numbers as IContactPhone.
    /// </summary>
    public interface IContact
    {
        long Id { get; }
        string FirstName { get; }
        string LastName { get; }
        string Type { get; }
        string Email { get; }
        string Organization { get; }
        IList<IContactPhone> Phone { get; }
    }

    public interface IContacts
    {
        IList<IContact> Line2Contacts { get; }
    }
}
