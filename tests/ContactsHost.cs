using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Google.GData.Client;
using Pritenex;
using Pritenex.Models;

namespace Tests
{
    /// <summary>
    /// The host's side of the contacts sources and the Google sign-in: it records every contact
    /// output and every call the sources make, so that tests can wait for them in order.
    /// </summary>
    public sealed class ContactsHost : IContactsHandler, IContactsSettingsLax, IContactsSettingsGoogle, IGoogleAuthHandler
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        public BlockingCollection<string> Events { get; } = new BlockingCollection<string>();

        public LaxClient LaxClient { get; set; }
        public bool UseLax { get; set; } = true;
        public bool UseGoogle { get; set; } = true;
        public OAuth2Parameters OAuth2Params { get; set; }

        public bool IsNetworkAvailable => true;
        public string ImageCacheDirectory { get; } = Directory.CreateTempSubdirectory("contacts-").FullName;

        public SynchronizationContext Dispatcher { get; } = new SynchronizationContext();
        public GoogleContactsTokenData TokenData { get; set; } = new GoogleContactsTokenData();
        public Func<Uri, Uri> SignInPage { get; set; }

        public GoogleContactsTokenData GetContactsTokenData() => TokenData;

        public void SaveGoogleContactsTokenData(GoogleContactsTokenData tokenData) => TokenData = tokenData;

        public void RefreshContactsAccessToken(string refreshToken)
        {
            var (accessToken, expiration) = LaxClient.RefreshGoogleContactsAccessToken(refreshToken);
            OAuth2Params.AccessToken = accessToken;
            OAuth2Params.TokenExpiry = DateTime.Now.AddSeconds(expiration);
        }

        public Uri ShowSignInPage(Uri authorizationUri) => SignInPage(authorizationUri);

        public IContactOutput NewContact(IContactsSource source) => new ContactOutput();

        public string PrettyPrintTelephoneNumber(string number) => number.Insert(number.Length - 4, "-");

        public void ContactsChanged(IContactsSource source) => Events.Add("changed");

        public void ContactsSyncFailure(IContactsSource source, Exception ex, ContactException.Severity severity) => Events.Add(severity.ToString());

        /// <summary>
        /// Starts a sync and returns what the source reports of it. A start that meets a sync
        /// still finishing is ignored by the source, so it is repeated until a report comes.
        /// </summary>
        public string Next(Action start)
        {
            var deadline = DateTime.UtcNow + Patience;
            string report;
            do
            {
                start();
            }
            while (!Events.TryTake(out report, TimeSpan.FromSeconds(2)) && DateTime.UtcNow < deadline);
            // The source leaves its busy state just after reporting.
            Thread.Sleep(100);
            return report;
        }
    }

    /// <summary>
    /// A contact as the host shows it.
    /// </summary>
    public sealed class ContactOutput : IContactOutput
    {
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public string Key { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string JobTitle { get; set; }
        public string Organization { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string DefaultTelephoneNumber { get; set; }
        public string DefaultSMSNumber { get; set; }
        public string ImagePath { get; set; }
        public List<string> Emails { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();
        public bool Committed { get; private set; }

        public void AddEmailAddress(string address) => Emails.Add(address);
        public void AddCategory(string category) => Categories.Add(category);
        public void Commit() => Committed = true;
    }

    /// <summary>
    /// A new contact as the host's user typed it.
    /// </summary>
    public sealed class ContactInput : IContactInput
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string JobTitle { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string DefaultTelephoneNumber { get; set; }
    }
}
