/*
 * Mirrors the signed-in user's Google contacts through the People API and publishes them to the
 * base class; it can also create a contact there. Each Sync builds a service from the settings and
 * takes the snapshot left by the previous pass, which holds a sync token and a dictionary keyed by
 * resource name. With a snapshot, only changes since that token are requested; without one, every
 * connection is listed. Pages are merged into the dictionary and deleted people are removed. The
 * new snapshot is then stored, the contacts are republished if anything changed, and missing
 * photos are downloaded. SetRefresh and Sync share the snapshot and mode fields through atomic
 * swaps.
 */
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Services;
using Google.GData.Client;
using Google;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Pritenex
{
    public class ContactsSourceGoogle : ContactsSourceBase
    {
        /// <summary>
        /// Pairs a published contact with the URI of its photo and a local file path, and tracks
        /// whether that file still has to be downloaded. Output.ImagePath is set only once the file
        /// exists on disk.
        /// </summary>
        private class ContactInfo
        {
            public ContactInfo(IContactOutput output)
            {
                if (output == null)
                {
                    throw new ArgumentNullException("output");
                }
                Output = output;
                ImageUri = null;
                ImagePath = null;
                NeedsImage = false;
            }

            public IContactOutput Output { get; private set; }

            public Uri ImageUri { get; private set; }

            public string ImagePath { get; private set; }

            public bool NeedsImage { get; private set; }

            /// <summary>
            /// A photo counts as needed only when both the URI and the path are set and no file
            /// exists at the path yet. A file that is already there is linked to the output at
            /// once.
            /// </summary>
            public void SetImageInfo(Uri imageUri, string imagePath)
            {
                ImageUri = imageUri;
                ImagePath = imagePath;
                if (ImageUri != null && !string.IsNullOrEmpty(imagePath))
                {
                    if (File.Exists(ImagePath))
                    {
                        Output.ImagePath = ImagePath;
                        NeedsImage = false;
                    }
                    else
                    {
                        NeedsImage = true;
                    }
                }
                else
                {
                    NeedsImage = false;
                }
            }

            /// <summary>
            /// Called once the file is on disk. It links the file to the output and clears the
            /// flag, so later passes skip the download.
            /// </summary>
            public void ImageSaved()
            {
                Output.ImagePath = ImagePath;
                NeedsImage = false;
            }
        }

        /// <summary>
        /// Carries state from one sync pass to the next: the sync token from the last page that was
        /// read, and the contacts dictionary, which the next incremental pass edits in place.
        /// </summary>
        private class ContactsSnapshot
        {
            private Dictionary<string, ContactInfo> _contacts;
            private string _syncToken;

            public ContactsSnapshot(string syncToken, Dictionary<string, ContactInfo> contacts)
            {
                _syncToken = syncToken;
                _contacts = (contacts != null) ? contacts : new Dictionary<string, ContactInfo>();
            }

            public Dictionary<string, ContactInfo> Contacts
            {
                get { return _contacts; }
            }

            /// <summary>
            /// With no token, the request is left unchanged and does a full listing.
            /// </summary>
            public void UpdateRequest(ref PeopleResource.ConnectionsResource.ListRequest request)
            {
                if (string.IsNullOrEmpty(_syncToken))
                {
                    return;
                }

                request.SyncToken = _syncToken;
            }
        }

        /// <summary>
        /// _mode holds one of these two values. RefreshMode makes the next Sync discard the
        /// snapshot and list every connection.
        /// </summary>
        private const int UpdateMode = 0;
        private const int RefreshMode = 1;

        private static readonly string AppName;

        private IContactsSettingsGoogle _settings;

        private readonly IGoogleAuthHandler _authHandler;

        /// <summary>
        /// Sync takes this out (leaving null) at its start and puts a new one back only after all
        /// pages have been read. A pass that throws or stops early therefore leaves null, and the
        /// next pass starts over with a full listing.
        /// </summary>
        private ContactsSnapshot _contactsSnapshot;

        private int _mode;

        static ContactsSourceGoogle()
        {
            var assemblyName = System.Reflection.Assembly.GetEntryAssembly().GetName();
            AppName = $"Line2-{assemblyName.Name}-v{assemblyName.Version.ToString()}";
        }

        /// <summary>
        /// The source starts in update mode with no snapshot, so the first Sync lists every
        /// connection.
        /// </summary>
        public ContactsSourceGoogle(IContactsHandler handler, IContactsSettingsGoogle settings, IGoogleAuthHandler authHandler)
            : base(handler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            _settings = settings;
            _contactsSnapshot = null;
            _mode = UpdateMode;
            _authHandler = authHandler;
        }

        public override string Name
        {
            get
            {
                return "Google";
            }
        }

        /// <summary>
        /// Sends the built Person in a single create call. A null service means Google is switched
        /// off in the settings or no refresh token is stored.
        /// </summary>
        public override void CreateContact(IContactInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            var service = GetPeopleService();
            if (service == null)
            {
                throw new InvalidOperationException("Google Contacts are not enabled.");
            }
            var person = CreatePerson(input);

            var request = service.People.CreateContact(person);
            request.Execute();
        }

        protected override void Sync()
        {
            try
            {
                if (!IsOnLine)
                {
                    return;
                }

                PeopleServiceService service = GetPeopleService();
                if (service == null)
                {
                    // Google being off or unauthorized drops the snapshot and publishes null, so
                    // turning it back on begins with a full listing.
                    _contactsSnapshot = null;
                    RefreshContacts(null);
                    return;
                }

                // Lists the connections of the signed-in user. The field list covers what
                // ImportFromPerson and the photo handling read, plus metadata for the deleted flag
                // and memberships for categories. A page size of 1000 reduces the number of round
                // trips.
                PeopleResource.ConnectionsResource.ListRequest lastRequest = service.People.Connections.List("people/me");
                lastRequest.PersonFields = "names,emailAddresses,organizations,phoneNumbers,photos,metadata,memberships,biographies,addresses";
                lastRequest.PageSize = 1000;

                var snapshot = Interlocked.Exchange(ref _contactsSnapshot, null);
                // Both swaps are atomic, so a SetRefresh call made from another thread is used
                // exactly once. If the old mode was RefreshMode, the snapshot just taken is
                // dropped and this pass becomes a full listing.
                if (Interlocked.Exchange(ref _mode, UpdateMode) == RefreshMode)
                {
                    snapshot = null;
                }

                // A full listing always republishes, even when it returns no connections. Every
                // pass asks for a new sync token, so the next one can go by changes too.
                bool refreshContacts = (snapshot == null);
                lastRequest.RequestSyncToken = true;
                if (snapshot != null)
                {
                    // A request carrying a sync token returns only people changed since that
                    // token, including ones flagged deleted, so the loop below handles removals as
                    // well as updates.
                    snapshot.UpdateRequest(ref lastRequest);
                }

                // An incremental pass edits the snapshot's dictionary in place. A full listing
                // starts from an empty dictionary, so anyone not returned drops out.
                var contacts = (snapshot != null) ? snapshot.Contacts : new Dictionary<string, ContactInfo>();
                ListConnectionsResponse lastResponse;
                // Pages are read until the last one, which holds the sync token.
                do
                {
                    lastResponse = lastRequest.Execute();
                    // PageToken is set before the loop test, so the next Execute fetches the
                    // following page. On the last page NextPageToken is empty, the loop ends, and
                    // lastResponse holds the NextSyncToken.
                    lastRequest.PageToken = lastResponse.NextPageToken;
                    var connections = lastResponse.Connections ?? new List<Person>();
                    foreach (Person person in connections)
                    {
                        // Returning here leaves _contactsSnapshot null, so the next pass lists
                        // everything again.
                        if (!AllowSync)
                        {
                            // Sync is disabled so this thread should terminate.
                            return;
                        }

                        string key = GetKeyForPerson(person);
                        if (person.Metadata != null)
                        {
                            if ((person.Metadata.Deleted.HasValue) && (person.Metadata.Deleted.Value))
                            {
                                // Removing a key that was never stored changes nothing, so only a
                                // real removal forces republishing.
                                if (contacts.Remove(key))
                                {
                                    refreshContacts = true;
                                }
                                continue;
                            }
                        }
                        var info = CreateContactInfoFromPerson(person);
                        // A new or updated person replaces any earlier entry with the same
                        // resource name, and any such change causes a republish.
                        contacts[key] = info;
                        refreshContacts = true;
                    }
                }
                while (!string.IsNullOrEmpty(lastResponse.NextPageToken));
                // The snapshot is stored before publishing and before photo downloads. If those
                // later steps fail, the next pass can still go by changes.
                Interlocked.Exchange(ref _contactsSnapshot, new ContactsSnapshot(lastResponse.NextSyncToken, contacts));

                if (refreshContacts)
                {
                    // RefreshContacts receives the Output objects held in the dictionary.
                    // ImageSaved later sets ImagePath on those same objects.
                    RefreshContactInfo(contacts);
                    refreshContacts = false;
                }

                // Because the same ContactInfo objects carry over in the snapshot, a photo whose
                // download failed keeps NeedsImage set and is tried again on a later incremental
                // pass.
                foreach (ContactInfo info in contacts.Values)
                {
                    // Sync is disabled so this thread should terminate.
                    if (!AllowSync)
                    {
                        return;
                    }

                    if (info.NeedsImage)
                    {
                        SavePersonImage(info);
                    }
                }
            }
            catch (GoogleApiException e)
            {
                // A 401 or 403 response goes to HandlePermanentFailure. Other API errors go to
                // HandleException, except those whose inner WebException reports a name resolution
                // failure, which are dropped without being reported.
                switch (e.HttpStatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        HandlePermanentFailure(e);
                        return;
                }
                var webException = e.InnerException as WebException;
                if ((webException == null) || (webException.Status != WebExceptionStatus.NameResolutionFailure))
                {
                    HandleException(e);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Only sets the flag. The full listing happens at the start of the next Sync, which also
        /// switches the mode back to UpdateMode.
        /// </summary>
        protected override void SetRefresh()
        {
            Interlocked.Exchange(ref _mode, RefreshMode);
        }

        /// <summary>
        /// After both settings are cleared, GetPeopleService returns null, so later Sync passes
        /// publish null and CreateContact throws.
        /// </summary>
        protected override void Disable()
        {
            _settings.OAuth2Params = null;
            _settings.UseGoogle = false;
        }

        /// <summary>
        /// Builds a new service on each call. Authorization is applied to each HTTP client by
        /// ConfigurableHttpClientInitializer, which may refresh the access token at that point.
        /// </summary>
        private PeopleServiceService GetPeopleService()
        {
            if (!_settings.UseGoogle)
            {
                return null;
            }

            OAuth2Parameters parameters = _settings.OAuth2Params;
            if ((parameters == null) || string.IsNullOrEmpty(parameters.RefreshToken))
            {
                return null;
            }

            var initializer = new PeopleServiceService.Initializer()
            {
                HttpClientInitializer = new ConfigurableHttpClientInitializer(parameters, _authHandler),
                ApplicationName = AppName,
            };
            return new PeopleServiceService(initializer);
        }

        /// <summary>
        /// Returns true for a null person, or for a person with no memberships or no phone numbers.
        /// Only a person with both returns false.
        /// </summary>
        private bool DoesNotContainPhoneNumber(Person person)
        {
            if (person == null)
            {
                return true;
            }
            if ((person.Memberships == null) || (person.Memberships.Count == 0))
            {
                return true;
            }
            if ((person.PhoneNumbers == null) || (person.PhoneNumbers.Count == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when ImportFromPerson does. Otherwise only the first photo is considered,
        /// and its local path is derived from the URI's path segments.
        /// </summary>
        private ContactInfo CreateContactInfoFromPerson(Person person)
        {
            if (person == null)
            {
                throw new ArgumentNullException("person");
            }

            var output = ImportFromPerson(person);
            if (output == null)
            {
                return null;
            }

            var info = new ContactInfo(output);

            var photo = person.Photos?.FirstOrDefault();
            if (!string.IsNullOrEmpty(photo?.Url))
            {
                var photoUri = new Uri(photo?.Url);
                var imagePath = BuildImagePath(photoUri);
                info.SetImageInfo(photoUri, imagePath);
            }

            return info;
        }

        /// <summary>
        /// Only the first name entry, organization, address and biography are used. For phones,
        /// each type keeps the last number seen of that type, and any number flagged primary also
        /// becomes the default.
        /// </summary>
        private IContactOutput ImportFromPerson(Person person)
        {
            var contact = NewContact();
            contact.Key = GetKeyForPerson(person);

            if (person.Names != null)
            {
                var name = person.Names.FirstOrDefault();
                contact.FirstName = name?.GivenName;
                contact.LastName = name?.FamilyName;
                if (!string.IsNullOrEmpty(name?.DisplayName))
                {
                    contact.FullName = name?.DisplayName;
                }
                else
                {
                    // Without a display name, the honorific prefix is used as the full name, and
                    // it may be null.
                    contact.FullName = name?.HonorificPrefix;
                }
            }

            if (person.Organizations != null && person.Organizations.Count > 0)
            {
                var organization = person.Organizations.FirstOrDefault();
                contact.JobTitle = organization.Title;
                contact.Organization = organization.Name;
            }

            if (person.Addresses != null && person.Addresses.Count > 0)
            {
                contact.Address = person.Addresses.FirstOrDefault()?.FormattedValue;
            }

            contact.Notes = person.Biographies?.FirstOrDefault()?.Value;

            if (person.EmailAddresses != null && person.EmailAddresses.Count > 0)
            {
                foreach (var email in person.EmailAddresses)
                {
                    contact.AddEmailAddress(email.Value);
                }
            }

            if (person.PhoneNumbers != null && person.PhoneNumbers.Count > 0)
            {
                foreach (var phone in person.PhoneNumbers)
                {
                    // CanonicalForm is preferred, with the number as typed as the fallback. A type
                    // other than home, work or mobile, or no type at all, goes to
                    // OtherTelephoneNumber.
                    var number = phone.CanonicalForm ?? phone.Value;
                    if (phone.Type == "home")
                    {
                        contact.HomeTelephoneNumber = number;
                    }
                    else if (phone.Type == "work")
                    {
                        contact.BusinessTelephoneNumber = number;
                    }
                    else if (phone.Type == "mobile")
                    {
                        contact.MobileTelephoneNumber = number;
                    }
                    else
                    {
                        contact.OtherTelephoneNumber = number;
                    }
                    if (phone.Metadata != null)
                    {
                        if (phone.Metadata.Primary.HasValue && phone.Metadata.Primary.Value)
                        {
                            contact.DefaultTelephoneNumber = number;
                        }
                    }
                }
            }

            if (person.Memberships != null)
            {
                // Memberships carry only group resource names, so each group is fetched with its
                // own request to get its label. This separate service is built from the current
                // settings and disposed at the end of the method.
                var initializer = new PeopleServiceService.Initializer()
                {
                    HttpClientInitializer = new ConfigurableHttpClientInitializer(_settings.OAuth2Params, _authHandler),
                    ApplicationName = AppName,
                };
                using var googleContactService = new PeopleServiceService(initializer);
                foreach (var membership in person.Memberships)
                {
                    // A failed group lookup is ignored, so the contact is still imported, just
                    // without that category.
                    try
                    {
                        var resourceName = membership.ContactGroupMembership.ContactGroupResourceName;
                        if (!string.IsNullOrEmpty(resourceName))
                        {
                            var request = googleContactService.ContactGroups.Get(resourceName);
                            var contactGroup = request.Execute();
                            var label = contactGroup.FormattedName;
                            if (!string.IsNullOrEmpty(label))
                            {
                                contact.AddCategory(label);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing.
                    }
                }
            }

            // The image path stays unset here. ContactInfo assigns it once the photo file exists.
            contact.ImagePath = null;

            contact.Commit();
            return contact;
        }

        /// <summary>
        /// The resource name serves as both the dictionary key and the contact Key, which is how
        /// updates and deletions in later passes find the same entry.
        /// </summary>
        private string GetKeyForPerson(Person person)
        {
            if (person == null)
            {
                throw new ArgumentNullException("person");
            }
            return person.ResourceName;
        }

        /// <summary>
        /// Errors are reported as warnings and NeedsImage stays set, so a later pass that keeps
        /// this ContactInfo will try the download again.
        /// </summary>
        private void SavePersonImage(ContactInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            Uri photoUri = info.ImageUri;
            string imagePath = info.ImagePath;
            if ((photoUri == null) || string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            try
            {
                // A file already at the path counts as done without downloading it again.
                if (File.Exists(imagePath))
                {
                    info.ImageSaved();
                    return;
                }
                // The photo is written under another name first, so a download that fails
                // partway leaves no file at imagePath.
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead(photoUri))
                    {
                        using (var writeStream = File.Create(imagePath + ".part"))
                        {
                            stream.CopyTo(writeStream);
                        }
                    }
                }
                // The overwrite flag lets the finished download replace any file that reached
                // imagePath in the meantime.
                File.Move(imagePath + ".part", imagePath, true);

                info.ImageSaved();
            }
            catch (Exception e)
            {
                HandleWarning(e);
            }
        }

        /// <summary>
        /// Returns null when there is no URI. Otherwise the base ImagePath maps the URI's segments
        /// to a file path; for example, /a/b.jpg gives the segments /, a/ and b.jpg.
        /// </summary>
        private string BuildImagePath(Uri photoUri)
        {
            if (photoUri == null)
            {
                return null;
            }
            var segments = photoUri.Segments;
            return ImagePath(segments);
        }
        

        /// <summary>
        /// A null or empty dictionary is published as null rather than as an empty list.
        /// </summary>
        private void RefreshContactInfo(Dictionary<string, ContactInfo> contacts)
        {
            if (contacts == null || contacts.Count == 0)
            {
                RefreshContacts(null);
                return;
            }

            var contactsList = contacts.Values.Select(contact => contact.Output);
            RefreshContacts(contactsList.ToList());
        }
     

        /// <summary>
        /// Copies only non-empty fields. FullName goes to UnstructuredName, and JobTitle becomes an
        /// organization with no name. The default number is added as an extra phone of type main
        /// flagged primary, so it can repeat one of the typed numbers. PhoneNumbers is always set,
        /// even when the list is empty.
        /// </summary>
        private Person CreatePerson(IContactInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            var person = new Person();

            if (!string.IsNullOrEmpty(input.FirstName) || !string.IsNullOrEmpty(input.LastName) || !string.IsNullOrEmpty(input.FullName))
            {
                var name = new Name();
                if (!string.IsNullOrEmpty(input.FirstName))
                {
                    name.GivenName = input.FirstName;
                }
                if (!string.IsNullOrEmpty(input.LastName))
                {
                    name.FamilyName = input.LastName;
                }
                if (!string.IsNullOrEmpty(input.FullName))
                {
                    name.UnstructuredName = input.FullName;
                }
                person.Names = new List<Name>() { name };
            }

            if (!string.IsNullOrEmpty(input.JobTitle))
            {
                var organization = new Organization() { Title = input.JobTitle };
                person.Organizations = new List<Organization>() { organization };
            }

            if (!string.IsNullOrEmpty(input.Notes))
            {
                var biography = new Biography() { Value= input.Notes };
                person.Biographies = new List<Biography>() { biography };
            }

            if (!string.IsNullOrEmpty(input.Address))
            {
                var address = new Address() { FormattedValue = input.Address };
                person.Addresses = new List<Address>() { address };
            }

            var phones = new List<PhoneNumber>();

            if (!string.IsNullOrEmpty(input.HomeTelephoneNumber))
            {
                phones.Add(new PhoneNumber() { Value = input.HomeTelephoneNumber, Type = "home" });
            }

            if (!string.IsNullOrEmpty(input.BusinessTelephoneNumber))
            {
                phones.Add(new PhoneNumber() { Value = input.BusinessTelephoneNumber, Type = "work" });
            }

            if (!string.IsNullOrEmpty(input.MobileTelephoneNumber))
            {
                phones.Add(new PhoneNumber() { Value = input.MobileTelephoneNumber, Type = "mobile" });
            }

            if (!string.IsNullOrEmpty(input.OtherTelephoneNumber))
            {
                phones.Add(new PhoneNumber() { Value = input.OtherTelephoneNumber, Type = "other" });
            }

            if (!string.IsNullOrEmpty(input.DefaultTelephoneNumber))
            {
                phones.Add(new PhoneNumber() { Value = input.DefaultTelephoneNumber, Type = "main", Metadata = new FieldMetadata() { Primary = true} });
            }

            person.PhoneNumbers = phones;

            return person;
        }
    }
}
