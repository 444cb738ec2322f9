namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Reply of getContacts and setContacts: the account's contacts under the same "contacts" key
    /// that ContactsRequest sends.
    /// </summary>
    [DataContract]
    internal class ContactsResponse : BaseResponse, IContacts
    {
        private ParentChildList<IContact, ContactEntry> _contacts;

        public ContactsResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IContact> Line2Contacts
        {
            get { return _contacts.Parent; }
        }

        /// <summary>
        /// Fills the concrete Child list; Line2Contacts exposes the Parent list as interface types.
        /// </summary>
        [DataMember(Name = "contacts")]
        private IList<ContactEntry> ContactsJson
        {
            get { return _contacts.Child; }
            set { _contacts.Child = value; }
        }

        private void Init()
        {
            _contacts = new ParentChildList<IContact, ContactEntry>();
        }

        /// <summary>
        /// Recreates _contacts before the serializer assigns ContactsJson, because the constructor
        /// does not run then.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
