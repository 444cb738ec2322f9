/*
 * Each test builds its own StandInHost and gets clients from it: Client() for anonymous calls,
 * LoggedIn() for a session on the default account, or LoggedIn with a number and password for
 * another one. Refused wraps Assert.Throws to check the LaxResponseCode a refused call carries,
 * while plain HTTP errors surface as WebServiceClientException instead. Several tests change the
 * server's data and then read it back through the same client, so the order of calls inside a test
 * matters. Fixed ids, counts and text in the asserts come from the data the server starts with.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Pritenex;
using Sfo.Api;
using Xunit;
using static Tests.StandInHost;

namespace Tests
{
    /// <summary>
    /// Every LaxClient job, through the client, against the Lax stand-in and the tests' data.
    /// </summary>
    public class LaxClientTests
    {
        /// <summary>
        /// A fixed UTC instant used as the lower bound of several date-ranged queries.
        /// </summary>
        private static readonly DateTime November = new DateTime(2026, 11, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Asserts that the call throws LaxException with this code and returns it so callers can
        /// check more, such as its Message.
        /// </summary>
        private static LaxException Refused(LaxResponseCode code, Action call)
        {
            var e = Assert.Throws<LaxException>(call);
            Assert.Equal(code, e.ErrorCode);
            return e;
        }

        [Fact]
        public void AnonymousCallsNeedOnlyTheApiKey()
        {
            using var host = new StandInHost();
            var client = host.Client();
            // The current version gives Success, an older one OptionalUpdate with a download link,
            // an older one still MandatoryUpdate.
            Assert.Equal(LaxResponseCode.Success, client.CheckVersion("Line2", "3.6").LaxResponseCode);
            var update = client.CheckVersion("Line2", "3.2");
            Assert.Equal(LaxResponseCode.OptionalUpdate, update.LaxResponseCode);
            Assert.Equal("https://downloads.example/line2", update.UpdateUrl);
            Assert.Equal(LaxResponseCode.MandatoryUpdate, client.CheckVersion("Line2", "2.9").LaxResponseCode);
            Refused(LaxResponseCode.AppNotFound, () => client.CheckVersion("Fax", "1.0"));
            Assert.Equal(new[] { "MONTHLY", "YEARLY" }, client.GetProducts().Products.Select(p => p.Code));
            Assert.Equal(15m, client.GetProducts().Products[1].DiscountPercent);
            Assert.Equal("Billing is running normally.", client.GetBillingServiceStatus());
            // The API key is checked even on calls that need no login.
            Refused(LaxResponseCode.InvalidApiToken, () => new LaxClient(host.Uri, "wrong").GetProducts());
        }

        [Fact]
        public void SignInAndAccount()
        {
            using var host = new StandInHost();
            var client = host.Client();
            // Account calls before a login are refused with MissingAccessToken, not with an HTTP
            // error.
            Refused(LaxResponseCode.MissingAccessToken, () => client.GetUserInfo());
            var e = Refused(LaxResponseCode.InvalidPassword, () => client.LoginUser(Ada, "wrong", "tests", null));
            // The exception's Message carries the text the server sent.
            Assert.Equal("The password is wrong.", e.Message);
            // A login by email address returns the account's line number.
            Assert.Equal(Ada, client.LoginUser("ada@example.com", AdaPassword, "tests", null));
            Assert.True(client.IsLoggedIn());

            var info = client.GetUserInfo();
            Assert.Equal("Lovelace", info.Profile.LastName);
            Assert.Equal("Monthly plan", info.PlanInformation.PlanDescription);
            Assert.Equal("Visa", info.CardInfo.Type);
            // Compared in UTC so the check holds whatever kind the client gives RequestDate.
            Assert.Equal(new DateTime(2026, 11, 20, 14, 30, 0, DateTimeKind.Utc), info.PortInformation.Single().RequestDate.Value.ToUniversalTime());
            Assert.Null(info.PortInformation.Single().CommitDate);

            // Only City is sent; the unchanged FirstName below shows the rest of the profile is
            // kept.
            client.SetUserInfo(AdaPassword, new ProfileChanges { City = "Marylebone" });
            Assert.Equal("Marylebone", client.GetUserProfile().City);
            Assert.Equal("Ada", client.GetUserProfile().FirstName);
            client.SetUserPassword(null, AdaPassword, "engine-1843");
            // After the change a fresh login with the old password is refused, while the new one
            // works.
            Refused(LaxResponseCode.InvalidPassword, () => host.LoggedIn(Ada, AdaPassword));
            host.LoggedIn(Ada, "engine-1843");

            client.SetDnd(true);
            Assert.True(client.GetDnd());
            Refused(LaxResponseCode.InvalidForwardingNumber, () => client.SetForwardingNumber("call me"));
            client.SetForwardingNumber("5550160");
            client.SetPsnToken();
            Assert.Equal("5550900", client.GetSoftphoneConnectionSettings().DialerNumber);
            // The settings carry two connections.
            Assert.Equal(2, client.GetSoftphoneConnectionSettings().Connection.Count);
            Assert.Equal("Active", client.GetE911Status(Ada));
            // The logged-in account cannot ask for the status of another account's number.
            Refused(LaxResponseCode.InvalidPhoneNumber, () => client.GetE911Status(Bob));
        }

        [Fact]
        public void AClientStaysLoggedInWhenAnotherIsCreated()
        {
            using var host = new StandInHost();
            var ada = host.LoggedIn();
            var bob = host.Client();
            Assert.True(ada.IsLoggedIn());
            // Each client keeps its own session; creating or logging in a second one leaves the
            // first untouched.
            Assert.False(bob.IsLoggedIn());
            Assert.Equal("Ada", ada.GetUserProfile().FirstName);
            bob.LoginUser(Bob, BobPassword, "tests", null);
            Assert.Equal("Ada", ada.GetUserProfile().FirstName);
            Assert.Equal("Bob", bob.GetUserProfile().FirstName);
        }

        [Fact]
        public void CallRecordsAndActivity()
        {
            using var host = new StandInHost();
            var client = host.LoggedIn();
            var all = client.GetCallRecords(November.AddMonths(-1));
            // Records come back ordered 102, 101, 103; Records[1] is 101.
            Assert.Equal(new long[] { 102, 101, 103 }, all.Records.Select(r => r.Id));
            Assert.Equal(TimeSpan.FromSeconds(125), all.Records[1].Duration);
            Assert.Null(all.Records[0].Cost);

            var page = client.GetCallRecords(Ada, November, null, "outbound", 1, 1);
            // TotalRowCount counts every matching row, two, while the page of size one holds only
            // 101.
            Assert.Equal(2, page.TotalRowCount);
            Assert.Equal(101, page.Records.Single().Id);
            // Page 2 of size 2 over the three records holds just the third one, 103.
            Assert.Equal(103, client.GetCallRecords(2, 2).Records.Single().Id);

            client.DeleteCallRecords(new long[] { 101 });
            Assert.Equal(2, client.GetCallRecords(1, 10).TotalRowCount);
            // A second delete of the same id is refused rather than ignored.
            Refused(LaxResponseCode.InvalidValueForPost, () => client.DeleteCallRecords(new long[] { 101 }));

            var activity = client.GetAllActivity(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 31, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(1, activity.TotalCallsCount);
            Assert.Equal(1, activity.TotalVMCount);
            Assert.Equal(1, activity.TotalSMSCount);
            Assert.Equal(3, activity.TotalActivityCount);
            Assert.Equal("Lunch at noon?", activity.MessageRecords.Single().Message);
            // A span of about 30 days above passes, while one of 32 days is refused.
            Refused(LaxResponseCode.InvalidValueForPost, () => client.GetAllActivity(November, November.AddDays(32)));

            // CallID is required; a rating alone is refused with MissingPostArgument.
            Refused(LaxResponseCode.MissingPostArgument, () => client.AddCallDeviceRecords(new OnCallInfoChanges { Rating = 4 }));
            client.AddCallDeviceRecords(new OnCallInfoChanges { CallID = "call-1", Rating = 4 });
            // The report is stored on the account, readable from the server's state.
            Assert.Equal("call-1", host.State.AccountByNumber(Ada)["callDeviceReports"][0]["callID"].ToString());
        }

        [Fact]
        public void VoicemailAndGreetings()
        {
            using var host = new StandInHost();
            var client = host.LoggedIn();
            Assert.Equal(2, client.GetVoicemailRecords(1, 10).TotalRowCount);
            // With the second argument true only new voicemail comes back, so marking 201 old
            // empties the list.
            var fresh = client.GetVoicemailRecords(null, true, null, null).Records.Single();
            Assert.Equal(201, fresh.Id);
            Assert.Equal(TimeSpan.FromSeconds(31), fresh.Duration);
            Assert.Equal(202, client.GetVoicemailRecords(November).Records.Last().Id);
            client.SetVoicemailOld(201);
            Assert.Empty(client.GetVoicemailRecords(null, true, null, null).Records);
            // An unknown id is refused.
            Refused(LaxResponseCode.InvalidValueForPost, () => client.SetVoicemailOld(999));
            client.DeleteVoicemails(new long[] { 201, 202 });
            Assert.Empty(client.GetVoicemailRecords(1, 10).Records);

            Assert.Equal("Hello, this is Ada.", client.GetGreetings().Greetings.Single().Greeting);
            // A greeting type the server does not know is refused as a whole.
            Refused(LaxResponseCode.InvalidGreetingType, () => client.SetGreetings(new[] { new GreetingEntry { Type = "party" } }));
            var result = client.SetGreetings(new[] { new GreetingEntry { Type = "busy", Greeting = "Busy now." }, new GreetingEntry { Type = "standard", IsDefault = true, Greeting = "Hi." } });
            // UploadStatus has one entry per greeting sent, in the same order, each with status 0.
            Assert.Equal(new[] { "busy", "standard" }, result.UploadStatus.Select(s => s.Type));
            Assert.All(result.UploadStatus, s => Assert.Equal(0, s.Status));
            Assert.Equal(new[] { "Busy now.", "Hi." }, client.GetGreetings().Greetings.Select(g => g.Greeting));
        }

        [Fact]
        public void Contacts()
        {
            using var host = new StandInHost();
            var client = host.LoggedIn();
            var lax = client.FilterLine2Contacts(new[] { "5550101", "5550199", "5550102" });
            // 5550199 is not a Line2 number, so only the other two are returned, and Numbers holds
            // the same list.
            Assert.Equal(new[] { "5550101", "5550102" }, lax.Line2Numbers);
            Assert.Equal(lax.Line2Numbers, lax.Numbers);

            Assert.Equal(4, client.GetContacts().Line2Contacts.Count);
            Assert.Equal(501, client.GetContacts(ContactSearch.Type.Friend).Line2Contacts.Single().Id);
            Assert.Equal(502, client.GetContacts(search: "babbage").Line2Contacts.Single().Id);
            // Without Partial, "bab" matches nothing; with it, it finds contact 502.
            Assert.Empty(client.GetContacts(search: "bab").Line2Contacts);
            Assert.Equal(502, client.GetContacts(search: "bab", searchMode: ContactSearch.Mode.Partial).Line2Contacts.Single().Id);
            var bob = client.GetContacts(search: "5550111", searchMode: ContactSearch.Mode.Partial).Line2Contacts.Single();
            // Phone entries keep their order, Mobile then Business.
            Assert.Equal(new[] { "Mobile", "Business" }, bob.Phone.Select(p => p.Usage));

            client.UploadContacts(new[] { new ContactEntry { FirstName = "Grace", Phone = new[] { new ContactPhone { Usage = "Mobile", Number = "5550133" } } } });
            var grace = client.GetContacts(search: "Grace").Line2Contacts.Single();
            // New contacts get ids above the largest of the starting ones.
            Assert.True(grace.Id > 503);
            Refused(LaxResponseCode.InvalidPhoneNumber, () => client.UploadContacts(new[] { new ContactEntry { Phone = new[] { new ContactPhone { Number = "none" } } } }));
            // One unknown id makes the whole call fail; Grace is then deleted on her own.
            Refused(LaxResponseCode.InvalidContactId, () => client.DeleteContacts(new long[] { grace.Id, 999 }));
            client.DeleteContacts(new long[] { grace.Id });
            Assert.Empty(client.GetContacts(search: "Grace").Line2Contacts);

            client.BlockNumber("5550199");
            client.BlockNumber("5550166");
            // A blocked search narrows by name as well as by type.
            Assert.Equal(new long[] { 502 }, client.GetContacts(ContactSearch.Type.Blocked, "Charles").Line2Contacts.Select(c => c.Id));
            Assert.Equal(2, client.GetContacts(ContactSearch.Type.Blocked).Line2Contacts.Count);
            // Passing false unblocks the number, leaving only 5550166 blocked.
            client.BlockNumber("5550199", false);
            Assert.Equal("5550166", client.GetContacts(ContactSearch.Type.Blocked).Line2Contacts.Single().Phone.Single().Number);

            // SetContacts replaces the whole list, so afterwards only this contact is left.
            var set = client.SetContacts(new[] { new ContactEntry { FirstName = "Only", Phone = new[] { new ContactPhone { Number = "5550144" } } } });
            Assert.Equal("Only", set.Line2Contacts.Single().FirstName);
            Assert.Equal(set.Line2Contacts.Single().Id, client.GetContacts().Line2Contacts.Single().Id);
        }

        [Fact]
        public void GoogleTokensAndBilling()
        {
            using var host = new StandInHost();
            var client = host.LoggedIn();
            Assert.Null(client.GetGoogleRefreshToken("client-1"));
            client.SetGoogleRefreshToken("client-1", "refresh-1");
            Assert.Equal("refresh-1", client.GetGoogleRefreshToken("client-1"));
            // Refresh tokens are stored per account as well as per client id, so Bob sees none.
            Assert.Null(host.LoggedIn(Bob, BobPassword).GetGoogleRefreshToken("client-1"));

            // By default invoice 1002 is left out; anyStatus brings it back. Newest come first.
            Assert.Equal(new[] { "1003", "1001" }, client.GetBillingHistory().Invoices.Select(i => i.InvoiceNumber));
            Assert.Equal(new[] { "1003", "1002", "1001" }, client.GetBillingHistory(anyStatus: true).Invoices.Select(i => i.InvoiceNumber));
            var latest = client.GetBillingHistory(November, null, 1, true).Invoices.Single();
            Assert.Equal("1003", latest.InvoiceNumber);
            Assert.Equal(new DateTime(2026, 12, 10, 18, 45, 0, DateTimeKind.Utc), latest.InvoiceDate.ToUniversalTime());
        }

        [Fact]
        public void MessagesWithAnAttachment()
        {
            using var host = new StandInHost();
            var ada = host.LoggedIn();
            var bob = host.LoggedIn(Bob, BobPassword);
            string picture = Convert.ToBase64String(Encoding.ASCII.GetBytes("picture bytes"));
            var receipt = ada.SendMessage(Ada, new[] { Bob, "5550199", "nobody" }, "See this", "Photo", picture, "photo.png", "image/png");
            // Each recipient gets its own result, so one bad number does not fail the others.
            Assert.Equal(new[] { LaxResponseCode.Success, LaxResponseCode.Success, LaxResponseCode.SMSInvalidRecipientNumber }, receipt.SendResults.Select(r => r.Code));

            var received = bob.GetMessages(Bob, 301);
            var message = received.Records.Single();
            Assert.Equal(receipt.Id, message.Id);
            Assert.Equal(Ada, message.From);
            // The invalid recipient is left out of the stored message's To list.
            Assert.Equal(new[] { Bob, "5550199" }, message.To);
            Assert.True(message.IsNew);
            Assert.Equal("MMS", message.MessageClass);

            using (var http = new HttpClient())
            {
                // A plain HttpClient can fetch the media, since the URI itself carries the right
                // to it.
                var media = http.GetAsync(bob.GetMediaUri(Bob, message)).Result;
                Assert.Equal("image/png", media.Content.Headers.ContentType.MediaType);
                Assert.Equal("picture bytes", media.Content.ReadAsStringAsync().Result);
                // The sender asking through Bob's line gets 403, and a client without a session
                // gets 401.
                Assert.Equal(HttpStatusCode.Forbidden, http.GetAsync(ada.GetMediaUri(Bob, message)).Result.StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, http.GetAsync(host.Client().GetMediaUri(Bob, message)).Result.StatusCode);
            }

            Assert.Equal(2, bob.GetMessages(Bob, 1, 10).TotalRowCount);
            Assert.Equal(receipt.Id, ada.GetMessageThread(new[] { "5550199", Bob }, Ada).Records.Single().Id);
            Assert.Equal(301, ada.GetMessageThread(new[] { Ada }, Bob).Records.Single().Id);
            Assert.Equal(301, ada.GetMessages(Ada, November, new DateTime(2026, 12, 12, 10, 0, 0, DateTimeKind.Utc)).Records.Single().Id);
            // A line that does not belong to the logged-in account is refused.
            Refused(LaxResponseCode.InvalidLineNumber, () => ada.GetMessages(Bob, 0));

            bob.SetMessagesOld(Bob, new[] { receipt.Id });
            Assert.False(bob.GetMessages(Bob, 301).Records.Single().IsNew);
            bob.DeleteMessages(Bob, new[] { receipt.Id });
            Assert.Empty(bob.GetMessages(Bob, 301).Records);
            // Deleting is per line: Bob's delete leaves Ada's copy.
            Assert.Single(ada.GetMessages(Ada, 301).Records);

            var failed = ada.SendMessage(Ada, "nobody", "Hello");
            Assert.Equal(LaxResponseCode.SMSInvalidRecipientNumber, failed.SendResults.Single().Code);
            // An empty recipient list is refused as a whole instead of giving per-recipient
            // results.
            Refused(LaxResponseCode.SMSInvalidRequest, () => ada.SendMessage(Ada, new string[0], "Hello"));
        }

        [Fact]
        public void CallingAndConferences()
        {
            using var host = new StandInHost();
            var client = host.LoggedIn();
            Assert.Equal("5550900", client.GetDialThroughNumber("5550199", Ada));
            // With a location the server picks a different dial-through number.
            Assert.Equal("5550902", client.GetDialThroughNumber("5550199", Ada, 41.0, -73.9, null));
            Refused(LaxResponseCode.InvalidPhoneNumber, () => client.GetDialThroughNumber("x", Ada));
            string session = client.GetCallBack("5550199", Ada);
            client.CancelCallBack(session);
            // A callback session can be cancelled only once.
            Refused(LaxResponseCode.InvalidValueForPost, () => client.CancelCallBack(session));

            // Created through a client without a session.
            var key = host.Client().CreateConference();
            Assert.Equal("5550701", key.Number);
            Assert.Empty(client.GetConferenceState(key).Participants);
            var existing = client.GetConferenceState(new Conference("5550700", "271828"));
            Assert.Equal(new[] { "Ada Lovelace", "Charles Babbage" }, existing.Participants.Select(p => p.Cnam));
            // Dropping participant 2 leaves one; a second drop of the same one is refused.
            client.DropFromConference(new Conference("5550700", "271828"), 2);
            Assert.Single(client.GetConferenceState(new Conference("5550700", "271828")).Participants);
            Refused(LaxResponseCode.ConfDropPermissionDenied, () => client.DropFromConference(new Conference("5550700", "271828"), 2));
            // A conference key that does not match is refused when reading the conference's state.
            Refused(LaxResponseCode.ConfStatePermissionDenied, () => client.GetConferenceState(new Conference("5550700", "1")));
        }

        [Fact]
        public void AnHttpErrorRaisesWebServiceClientException()
        {
            using var host = new StandInHost();
            // The base path does not exist on the server, so the HTTP 404 surfaces as
            // WebServiceClientException rather than LaxException.
            var client = new LaxClient(new Uri(host.Uri, "nowhere/"), ApiKey);
            var e = Assert.Throws<WebServiceClientException>(() => client.GetProducts());
            Assert.Equal(HttpStatusCode.NotFound, e.Code);
        }

        /// <summary>
        /// The least IConferenceKey the conference calls need: a number and its key.
        /// </summary>
        private sealed class Conference : IConferenceKey
        {
            public Conference(string number, string key)
            {
                Number = number;
                ConferenceKey = key;
            }

            public string Number { get; }
            public string ConferenceKey { get; }
        }
    }
}
