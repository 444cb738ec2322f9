/*
 * Plays a host against a Lax service in four isolated steps. The first step uses a LaxClient to
 * check the version, log in and read the profile. That same logged-in client is then shared by the
 * contacts step and the softphone step. The contacts step waits on the host's callbacks for a
 * sync. The device step enumerates wave-in and wave-out devices. The softphone step logs the
 * number in with the client's access token, places a call and hangs it up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Pritenex;
using Pritenex.Softphone;
using WaveDevicesLib;

namespace Example
{
    /// <summary>
    /// Does a host's part against a Lax service: the client, the Lax contacts source, the wave
    /// devices and a softphone call. Run it with the service's address, e.g. the stand-in server's
    /// http://127.0.0.1:5080/.
    /// </summary>
    public static class Program
    {
        private const string ApiKey = "standin-api-key";
        private const string Number = "5550100";
        private const string Password = "lovelace-1815";
        private const string Callee = "5550101";

        public static void Main(string[] args)
        {
            // The first argument is the service's base URI. Without one, a default local address
            // is used.
            var uri = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            var client = new LaxClient(uri, ApiKey);
            Step("Lax client", () =>
            {
                // The version check is only printed. The steps go on whatever code it returns.
                var version = client.CheckVersion("Line2", "3.6");
                Console.WriteLine("Version check: " + version.LaxResponseCode + " " + version.Message);
                Console.WriteLine("Logged in as " + client.LoginUser(Number, Password, "Example", null));
                var profile = client.GetUserInfo().Profile;
                Console.WriteLine("User: " + profile.FirstName + " " + profile.LastName);
            });
            Step("Lax contacts", () => SyncContacts(client));
            Step("Wave devices", ListDevices);
            Step("Softphone", () => Call(client));
        }

        /// <summary>
        /// Runs a step; a failure is printed and the next step goes on.
        /// </summary>
        private static void Step(string name, Action step)
        {
            Console.WriteLine("== " + name);
            try
            {
                step();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
            }
        }

        private static void SyncContacts(LaxClient client)
        {
            // The one ContactsHost object acts as both the source's callback handler and its
            // settings.
            var host = new ContactsHost { LaxClient = client };
            using (var source = new ContactsSourceLax(host, host))
            {
                source.BeginSync();
                // Done is set by ContactsChanged or by ContactsSyncFailure. After 10 seconds with
                // neither, the step fails before EndSync is reached.
                if (!host.Done.Wait(TimeSpan.FromSeconds(10)))
                    throw new TimeoutException("The contacts did not arrive.");
                source.EndSync();
                // A failure reported through the callback is rethrown only after EndSync, so the
                // sync is always ended first.
                if (host.Failure != null)
                    throw host.Failure;
                // A null result means no contacts. The cast holds because NewContact always
                // creates Contact objects, and any other output type would throw
                // InvalidCastException.
                foreach (var contact in (source.GetLatest() ?? new IContactOutput[0]).Cast<Contact>())
                    Console.WriteLine(contact);
            }
        }

        private static void ListDevices()
        {
            Console.WriteLine(WaveInDevice.GetCount() + " wave-in and " + WaveOutDevice.GetCount() + " wave-out devices");
            for (int i = 0; i < WaveInDevice.GetCount(); i++)
            {
                var device = new WaveInDevice();
                // An index that fails to load is skipped without output.
                if (device.Load(i))
                    Console.WriteLine("In " + i + ": " + device.ProductName + " (" + device.EndpointId + ")");
            }
            for (int i = 0; i < WaveOutDevice.GetCount(); i++)
            {
                var device = new WaveOutDevice();
                if (device.Load(i))
                    Console.WriteLine("Out " + i + ": " + device.ProductName + " (" + device.EndpointId + ")");
            }
        }

        /// <summary>
        /// Logs the account's number in on the servers of its connection settings and calls.
        /// </summary>
        private static void Call(LaxClient client)
        {
            // Device 0 is chosen for both directions only when each side has at least one device.
            // Audio is set up statically, before any Softphone exists.
            if (WaveInDevice.GetCount() > 0 && WaveOutDevice.GetCount() > 0)
                Softphone.InitWaveAudio(0, 0);
            else
                Softphone.InitWaveAudio();
            // The connection servers are joined into one ';'-separated string for Login.
            string servers = string.Join(";", client.GetSoftphoneConnectionSettings().Connection);
            using (var softphone = new Softphone())
            {
                softphone.LineStatusChange += (line, status) => Console.WriteLine("Line " + line + ": " + status);
                // TOK_LINE_NONE is used for errors that belong to no line yet, before GetLine
                // exists.
                Check(softphone, LineId.TOK_LINE_NONE, softphone.CreateAudio());
                Check(softphone, LineId.TOK_LINE_NONE, softphone.Login(TOK_LoginMethod.TOK_LOGIN_METHOD_ACCESS_TOKEN, servers,
                    TOK_MobileNetworkType.TOK_NETWORK_TYPE_WIFI, Number, client.AccessToken, "3.6", "Linux", Environment.OSVersion.VersionString, "example"));
                // The line id that the engine gives the logged-in number addresses the call and
                // the hang-up.
                int line = softphone.GetLine(Number);
                Console.WriteLine(Number + " is on line " + line + "; calling " + Callee);
                Check(softphone, line, softphone.PlaceCall(line, Callee));
                // The hang-up follows PlaceCall immediately without waiting for any line status,
                // so only the status changes printed by the handler show how far the call got.
                Check(softphone, line, softphone.Hangup(line));
                softphone.LogoutAll();
            }
        }

        private static void Check(Softphone softphone, int line, TOK_ErrorCode code)
        {
            // A failing code stops the rest of the call. Leaving the using block still disposes
            // the softphone, and Step prints the code with that line's last error.
            if (code != TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS)
                throw new InvalidOperationException(code + ": " + softphone.GetLastError(line));
        }

        /// <summary>
        /// The host's side of the contacts source: settings, callbacks and contact outputs.
        /// </summary>
        private sealed class ContactsHost : IContactsHandler, IContactsSettingsLax
        {
            /// <summary>
            /// Once set, the event stays set, so a second callback changes nothing for the wait.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public Exception Failure;

            public bool UseLax { get; set; } = true;
            public LaxClient LaxClient { get; set; }
            public bool IsNetworkAvailable => true;
            public string ImageCacheDirectory => Path.GetTempPath();

            public IContactOutput NewContact(IContactsSource source) => new Contact();
            public string PrettyPrintTelephoneNumber(string number) => number;
            public void ContactsChanged(IContactsSource source) => Done.Set();

            /// <summary>
            /// Severity is ignored, so every reported failure ends the wait and fails the step.
            /// </summary>
            public void ContactsSyncFailure(IContactsSource source, Exception ex, ContactException.Severity severity)
            {
                Failure = ex;
                Done.Set();
            }
        }

        private sealed class Contact : IContactOutput
        {
            /// <summary>
            /// There is one entry per number kind, so a later value of the same kind overwrites the
            /// earlier one. A null number is kept and prints as an empty value.
            /// </summary>
            private readonly Dictionary<string, string> _numbers = new Dictionary<string, string>();
            private string _firstName, _lastName;

            /// <summary>
            /// Subscriptions are dropped, so no PropertyChanged is ever raised.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

            /// <summary>
            /// Empty setters discard what the source assigns. Only names and the four number kinds
            /// are kept.
            /// </summary>
            public string Key { set { } }
            public string FirstName { set { _firstName = value; } }
            public string LastName { set { _lastName = value; } }
            public string FullName { set { } }
            public string JobTitle { set { } }
            public string Organization { set { } }
            public string Address { set { } }
            public string Notes { set { } }
            public string HomeTelephoneNumber { set { _numbers["home"] = value; } }
            public string MobileTelephoneNumber { set { _numbers["mobile"] = value; } }
            public string BusinessTelephoneNumber { set { _numbers["business"] = value; } }
            public string OtherTelephoneNumber { set { _numbers["other"] = value; } }
            public string DefaultTelephoneNumber { set { } }
            public string DefaultSMSNumber { set { } }
            public string ImagePath { set { } }

            public void AddEmailAddress(string address) { }
            public void AddCategory(string category) { }
            public void Commit() { }

            public override string ToString()
            {
                // Example: FirstName "A", LastName never set, MobileTelephoneNumber "123". Then "A
                // " is trimmed to "A", giving "A: mobile 123". With no name at all, the text
                // starts with ": ".
                return (_firstName + " " + _lastName).Trim() + ": " + string.Join(", ", _numbers.Select(n => n.Key + " " + n.Value));
            }
        }
    }
}
