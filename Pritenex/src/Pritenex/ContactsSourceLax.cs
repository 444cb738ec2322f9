/*
 * Supplies contacts from a client held in the settings. Sync fetches every contact in one call,
 * converts those that have phone numbers, and publishes the whole list; nothing is carried over
 * between passes. CreateContact uploads a single entry through the same client. The base class
 * receives the default failure limit and a 30-minute period.
 */
using System;
using System.Collections.Generic;

namespace Pritenex
{
    public class ContactsSourceLax : ContactsSourceBase
    {
        /// <summary>
        /// These usage labels are written when creating contacts. Import matches usages
        /// case-insensitively against the lowercase copies below, so "HOME" and "home" land in the
        /// same field.
        /// </summary>
        public const string BusinessLabel = "Business";
        public const string HomeLabel = "Home";
        public const string MobileLabel = "Mobile";
        public const string OtherLabel = "Other";
        public const string UnknownLabel = "Unknown";

        private const string BusinessLabelLower = "business";
        private const string HomeLabelLower = "home";
        private const string MobileLabelLower = "mobile";
        private const string OtherLabelLower = "other";
        private const string UnknownLabelLower = "unknown";

        private static readonly TimeSpan LaxDefaultPeriod;

        private IContactsSettingsLax _settings;

        static ContactsSourceLax()
        {
            // The 30-minute period is passed to the base constructor along with
            // DefaultMaxFailures.
            LaxDefaultPeriod = TimeSpan.FromMinutes(30.0);
        }

        public ContactsSourceLax(IContactsHandler handler, IContactsSettingsLax settings)
            : base(handler, DefaultMaxFailures, LaxDefaultPeriod)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            _settings = settings;
        }

        public override string Name
        {
            get
            {
                return "Line2";
            }
        }

        /// <summary>
        /// Each non-empty typed number becomes a ContactPhone labelled with its capitalized usage,
        /// added in the order business, home, mobile, other. The default number, email, address and
        /// job title are not sent.
        /// </summary>
        public override void CreateContact(IContactInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Sends one entry in an array; the upload call takes a collection of contacts.
            var contact = new ContactEntry
            {
                FirstName = input.FirstName,
                LastName = input.LastName,
                Organization = input.Notes,
                Phone = new List<ContactPhone>()
            };

            if (!string.IsNullOrEmpty(input.BusinessTelephoneNumber))
            {
                var phone = new ContactPhone { Number = input.BusinessTelephoneNumber, Usage = BusinessLabel };
                contact.Phone.Add(phone);
            }

            if (!string.IsNullOrEmpty(input.HomeTelephoneNumber))
            {
                var phone = new ContactPhone { Number = input.HomeTelephoneNumber, Usage = HomeLabel };
                contact.Phone.Add(phone);
            }

            if (!string.IsNullOrEmpty(input.MobileTelephoneNumber))
            {
                var phone = new ContactPhone { Number = input.MobileTelephoneNumber, Usage = MobileLabel };
                contact.Phone.Add(phone);
            }

            if (!string.IsNullOrEmpty(input.OtherTelephoneNumber))
            {
                var phone = new ContactPhone { Number = input.OtherTelephoneNumber, Usage = OtherLabel };
                contact.Phone.Add(phone);
            }

            var contacts = new[] { contact };
            _settings.LaxClient.UploadContacts(contacts);
        }

        protected override void Sync()
        {
            // With this source switched off, null is published so that no contacts from it remain
            // listed.
            if (!_settings.UseLax)
            {
                RefreshContacts(null);
                return;
            }

            try
            {
                // With no client, the try block does nothing and RefreshContacts is not called for
                // this pass.
                if (_settings.LaxClient != null)
                {
                    // Fetches every contact in partial mode in a single call. Each pass rebuilds
                    // the full list from scratch.
                    IContacts laxContacts = _settings.LaxClient.GetContacts(ContactSearch.Type.All, null, ContactSearch.Mode.Partial);

                    var contacts = new List<IContactOutput>();
                    foreach (var laxContact in laxContacts.Line2Contacts)
                    {
                        // Sync is disabled so this thread should terminate.
                        if (!AllowSync)
                        {
                            // Returning here publishes nothing for this pass.
                            return;
                        }

                        IContactOutput contact = Import(laxContact);
                        if (contact != null)
                        {
                            contacts.Add(contact);
                        }
                    }
                    // The whole list replaces the published set every time, even when it is empty.
                    RefreshContacts(contacts);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        protected override void Disable()
        {
            _settings.UseLax = false;
        }

        /// <summary>
        /// Contacts without phone numbers are skipped by returning null, which Sync leaves out of
        /// the list. The Id, as text, becomes the key.
        /// </summary>
        private IContactOutput Import(IContact item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Phone == null || item.Phone.Count == 0)
            {
                return null;
            }

            var contact = NewContact();

            contact.Key = item.Id.ToString();
            // Empty strings are stored as null, so an absent name and an empty name look the same
            // to the output.
            contact.FirstName = EmptyToNull(item.FirstName);
            contact.LastName = EmptyToNull(item.LastName);
            contact.Organization = EmptyToNull(item.Organization);

            AddEmail(contact, item.Email);

            var phones = item.Phone;
            foreach (var phone in phones)
            {
                string number = PrettyPrintTelephoneNumber(phone.Number);
                // An empty or missing usage switches on null and falls to the default. So do
                // usages without a case here, such as "other", "unknown" or "Work", which all land
                // in OtherTelephoneNumber. A later number with the same usage replaces an earlier
                // one.
                switch (string.IsNullOrEmpty(phone.Usage) ? null : phone.Usage.ToLower())
                {
                    case BusinessLabelLower:
                        contact.BusinessTelephoneNumber = number;
                        break;

                    case HomeLabelLower:
                        contact.HomeTelephoneNumber = number;
                        break;

                    case MobileLabelLower:
                        contact.MobileTelephoneNumber = number;
                        break;

                    default:
                        contact.OtherTelephoneNumber = number;
                        break;
                }
            }

            contact.Commit();
            return contact;
        }

        private string EmptyToNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// An empty address is skipped, so AddEmailAddress only receives non-empty values.
        /// </summary>
        private void AddEmail(IContactOutput contact, string address)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }
            if (string.IsNullOrEmpty(address))
            {
                return;
            }

            contact.AddEmailAddress(address);
        }
    }
}
