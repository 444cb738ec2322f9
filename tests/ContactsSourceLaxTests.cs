/*
 * Tests of ContactsSourceLax against a StandInHost server, with one ContactsHost serving as both
 * the handler and the settings. Each pass is started through ContactsHost.Next, which returns the
 * first event the source reports: "changed" or the name of a failure severity. The first test
 * checks what the source publishes, a contact created through it, and a null result once UseLax is
 * off. The second checks that repeated failures are reported as Failure, then DuplicateFailure,
 * then PermanentFailure, and that the last one turns the Lax source off.
 */
using System;
using System.Linq;
using Pritenex;
using Xunit;
using static Tests.StandInHost;

namespace Tests
{
    public class ContactsSourceLaxTests
    {
        [Fact]
        public void SyncPublishesContactsWithNumbersAndBringsBackCreatedOnes()
        {
            using var server = new StandInHost();
            // LoggedIn gives a client that already holds an access token, so the first pass can
            // read the account's contacts.
            var host = new ContactsHost { LaxClient = server.LoggedIn() };
            using var source = new ContactsSourceLax(host, host);

            Assert.Equal("changed", host.Next(source.BeginSync));
            // Keys are the Lax contact ids as strings.
            var contacts = source.GetLatest().Cast<ContactOutput>().ToDictionary(c => c.Key);
            Assert.Equal(new[] { "501", "502", "503" }, contacts.Keys.OrderBy(k => k));
            var bob = contacts["501"];
            Assert.Equal(("Bob", "Builders Ltd"), (bob.FirstName, bob.Organization));
            // Numbers pass through the host's PrettyPrintTelephoneNumber, which inserts a hyphen
            // before the last four digits.
            Assert.Equal(("555-0101", "555-0111"), (bob.MobileTelephoneNumber, bob.BusinessTelephoneNumber));
            Assert.Equal(new[] { "bob@example.com" }, bob.Emails);
            Assert.Equal("555-0199", contacts["502"].HomeTelephoneNumber);
            // Contact 503 is published even though it has no first name.
            Assert.Null(contacts["503"].FirstName);
            Assert.Equal("555-0177", contacts["503"].OtherTelephoneNumber);
            Assert.All(contacts.Values, c => Assert.True(c.Committed));

            // Traced through the hyphen rule above, "5550133" comes back as "555-0133", but only
            // after the Refresh below reads the contacts again.
            source.CreateContact(new ContactInput { FirstName = "Grace", LastName = "Hopper", MobileTelephoneNumber = "5550133", HomeTelephoneNumber = "5550134" });
            Assert.Equal("changed", host.Next(source.Refresh));
            var grace = source.GetLatest().Cast<ContactOutput>().Single(c => c.LastName == "Hopper");
            Assert.Equal(("555-0133", "555-0134"), (grace.MobileTelephoneNumber, grace.HomeTelephoneNumber));

            // With the setting off, the next pass publishes null rather than an empty list.
            host.UseLax = false;
            Assert.Equal("changed", host.Next(source.Refresh));
            Assert.Null(source.GetLatest());
            // The using statement disposes the source a second time.
            source.Dispose();
        }

        [Fact]
        public void FailuresGrowFromFailureToPermanent()
        {
            using var server = new StandInHost();
            // Client() is not logged in, so every pass fails until the client logs in.
            var host = new ContactsHost { LaxClient = server.Client() };
            using var source = new ContactsSourceLax(host, host) { MaxFailures = 3 };

            Assert.Equal("Failure", host.Next(source.BeginSync));
            // A second failure right after the first is reported as DuplicateFailure.
            Assert.Equal("DuplicateFailure", host.Next(source.Refresh));
            host.LaxClient.LoginUser(Ada, AdaPassword, "tests", null);
            // Clearing the server's tokens after the login leaves the client with a token the
            // server rejects, so passes keep failing.
            server.State.AccessTokens.Clear();
            // A short Period would make passes restart almost at once if the sync kept running;
            // the final check relies on this.
            source.Period = TimeSpan.FromMilliseconds(100);
            Assert.Equal("PermanentFailure", host.Next(source.Refresh));
            // The permanent failure turns the source off through the host's UseLax setting.
            Assert.False(host.UseLax);
            // The permanent failure ends the sync: no pass runs again by itself.
            Assert.False(host.Events.TryTake(out var late, TimeSpan.FromSeconds(1)), late);
        }
    }
}
