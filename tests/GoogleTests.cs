/*
 * NewHost points the People client at the server through an environment variable and installs a
 * SignInBrowser as the host's sign-in page. SignIn runs a whole GoogleAuthRequest and returns its
 * OAuth2Parameters; the sync tests put these into OAuth2Params before they create a
 * ContactsSourceGoogle, because the source reads its credentials from the host. One ContactsHost
 * plays settings, contacts handler and Google auth handler. The tests cover a full sign-in, saved
 * tokens, refused answers, full and change-only syncs, paging, renewal of an expired token and
 * credentials the server rejects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Google.Apis.PeopleService.v1;
using Google.GData.Client;
using Pritenex;
using Pritenex.Models;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Google sign-in and Google contacts against the stand-ins of Google's services. The People
    /// client finds the stand-in through the process's environment, so these tests run in turn.
    /// </summary>
    public class GoogleTests
    {
        /// <summary>
        /// The server knows this client id; the test at the refused sign-in uses "unknown-client"
        /// to get invalid_client instead.
        /// </summary>
        private const string ClientId = "test-client.apps.example";
        private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
        /// <summary>
        /// A completed sign-in must report this as its RedirectUri.
        /// </summary>
        private const string RedirectEndpoint = "https://callback.example";
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        private static ContactsHost NewHost(StandInHost server)
        {
            // The variable is process-wide, so each test sets it for its own server before any
            // People client is made.
            Environment.SetEnvironmentVariable(PeopleServiceService.BaseUriVariable, server.Uri.ToString());
            // The host's ShowSignInPage forwards to this delegate, and tests replace it to change
            // or fail the answer.
            return new ContactsHost { LaxClient = server.LoggedIn(), SignInPage = new SignInBrowser(server.Uri).ShowSignInPage };
        }

        private static OAuth2Parameters SignIn(ContactsHost host)
        {
            using var request = new GoogleAuthRequest(ClientId, host);
            request.Begin();
            // The wait handle is signaled when the request completes; the assert fails if that
            // takes longer than Patience.
            Assert.True(request.AsyncWaitHandle.WaitOne(Patience));
            return request.OAuth2Parameters;
        }

        [Fact]
        public void SignInRunsThroughThePageAndTheLaxExchange()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            using var request = new GoogleAuthRequest(ClientId, host);
            var called = new ManualResetEventSlim();
            // The callback passed to Begin runs once the request completes.
            request.Begin(result => called.Set());
            Assert.True(called.Wait(Patience));
            Assert.True(request.IsCompleted);

            var parameters = request.OAuth2Parameters;
            Assert.Equal((ClientId, RedirectEndpoint), (parameters.ClientId, parameters.RedirectUri));
            Assert.Contains(parameters.AccessToken, server.State.GoogleAccessTokens.Keys);
            Assert.Contains(parameters.RefreshToken, server.State.GoogleRefreshTokens);
            // The server grants an hour; the window of 59 to 61 minutes leaves room for time spent
            // during the test.
            Assert.InRange(parameters.TokenExpiry, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            // The request saves its tokens through SaveGoogleContactsTokenData, which replaces
            // host.TokenData.
            Assert.Equal(parameters.RefreshToken, host.TokenData.ContactsRefreshToken);
            Assert.Equal(parameters.AccessToken, host.TokenData.ContactsAccessToken);
        }

        [Fact]
        public void SavedTokensCompleteAtOnce()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            // A Local-kind expiry, which must reach TokenExpiry unchanged.
            var expires = new DateTime(2027, 1, 1, 12, 0, 0, DateTimeKind.Local);
            host.TokenData = new GoogleContactsTokenData { ContactsAccessToken = "saved-access", ContactsRefreshToken = "saved-refresh", ContactsAccessTokenExpires = expires };
            // The page throws, so a completed sign-in proves the saved tokens were used without
            // showing it.
            host.SignInPage = uri => throw new InvalidOperationException("No page is shown when tokens are saved.");
            var parameters = SignIn(host);
            Assert.Equal(("saved-access", "saved-refresh", expires), (parameters.AccessToken, parameters.RefreshToken, parameters.TokenExpiry));
        }

        [Fact]
        public void AWrongStateOrAnErrorLeavesTheSignInUnauthorized()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            var browser = host.SignInPage;
            // Each "state=" in the browser's answer gets an "x" after it, so the returned state no
            // longer matches the request's.
            host.SignInPage = uri => new Uri(browser(uri).ToString().Replace("state=", "state=x"));
            var statuses = new List<string>();
            var ends = new List<bool>();
            var handler = new GoogleContactsAuthorizationHandler(host, ClientId, AuthorizationEndpoint, RedirectEndpoint, new[] { "contacts" });
            handler.StatusChanged += (s, e) => statuses.Add(e.Status);
            handler.UserAuthorized += (s, e) => ends.Add(e.Authorized);
            // Result blocks until the attempt ends; false means not authorized.
            Assert.False(handler.TryAuthorizeAsync().Result);
            // StatusChanged reports the reason as its last status.
            Assert.Equal("The sign-in answer does not belong to this request.", statuses.Last());

            // A client id the server does not know, so the code exchange is refused with
            // invalid_client.
            var unknown = new GoogleContactsAuthorizationHandler(host, "unknown-client", AuthorizationEndpoint, RedirectEndpoint, new[] { "contacts" });
            unknown.StatusChanged += (s, e) => statuses.Add(e.Status);
            unknown.UserAuthorized += (s, e) => ends.Add(e.Authorized);
            host.SignInPage = browser;
            Assert.False(unknown.TryAuthorizeAsync().Result);
            Assert.Equal("Google refused the sign-in: invalid_client", statuses.Last());
            // UserAuthorized fires once per failed attempt, each time with false.
            Assert.Equal(new[] { false, false }, ends);
            // Neither attempt got as far as a refresh token.
            Assert.Empty(server.State.GoogleRefreshTokens);

            // An unauthorized sign-in leaves the request pending until it is cancelled.
            host.SignInPage = uri => null;
            using var request = new GoogleAuthRequest(ClientId, host);
            var called = new ManualResetEventSlim();
            request.Begin(result => called.Set());
            // The callback has not run after a second, so the request is still pending.
            Assert.False(called.Wait(TimeSpan.FromSeconds(1)));
            // Cancel completes the request and runs the callback, leaving OAuth2Parameters null.
            request.Cancel();
            Assert.True(called.IsSet);
            Assert.True(request.IsCompleted);
            Assert.Null(request.OAuth2Parameters);
        }

        [Fact]
        public void ContactsSyncFullyThenByChanges()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            // The source takes its credentials from OAuth2Params, so they are set before it is
            // created.
            host.OAuth2Params = SignIn(host);
            using var source = new ContactsSourceGoogle(host, host, host);

            Assert.Equal("changed", host.Next(source.BeginSync));
            var contacts = source.GetLatest().Cast<ContactOutput>().ToDictionary(c => c.Key);
            // Keys are the People resource names.
            Assert.Equal(new[] { "people/c1", "people/c2" }, contacts.Keys.OrderBy(k => k));
            var bob = contacts["people/c1"];
            Assert.Equal(("Bob Builder", "Bob", "Builder"), (bob.FullName, bob.FirstName, bob.LastName));
            Assert.Equal(("Foreman", "Builders Ltd"), (bob.JobTitle, bob.Organization));
            Assert.Equal(("1 Yard Lane, Leeds", "Can we fix it?"), (bob.Address, bob.Notes));
            Assert.Equal(new[] { "bob@example.com", "bob@builders.example" }, bob.Emails);
            // Unlike the Lax source, these numbers come through without the hyphen rule; the
            // default number equals the mobile one here.
            Assert.Equal(("+15550101", "5550111", "+15550101"), (bob.MobileTelephoneNumber, bob.BusinessTelephoneNumber, bob.DefaultTelephoneNumber));
            Assert.Equal(new[] { "Friends", "My Contacts" }, bob.Categories);
            Assert.Equal("5550199", contacts["people/c2"].HomeTelephoneNumber);
            // The image is fetched after the contact is published, so the test polls until the
            // path is set.
            Assert.True(SpinWait.SpinUntil(() => bob.ImagePath != null, Patience));
            Assert.Equal(host.ImageCacheDirectory, Path.GetDirectoryName(bob.ImagePath));
            // The cached file must hold exactly the bytes the server serves for this person.
            Assert.Equal(Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2Q=="), File.ReadAllBytes(bob.ImagePath));
            // A person without a photo gets no image path.
            Assert.Null(contacts["people/c2"].ImagePath);

            // Two passes by changes: the first must bring the sync token that the second uses.
            source.CreateContact(new ContactInput { FirstName = "Grace", MobileTelephoneNumber = "5550133" });
            // This pass reads changes and stores the sync token the next one uses.
            Assert.Equal("changed", host.Next(source.BeginSync));
            // Removed on the server only, so the next pass learns of it as a change.
            server.State.RemovePerson("people/c2");
            Assert.Equal("changed", host.Next(source.BeginSync));
            var changed = source.GetLatest().Cast<ContactOutput>().ToList();
            Assert.Equal(new[] { "Bob", "Grace" }, changed.Select(c => c.FirstName).OrderBy(n => n));
            // A change-only pass keeps the same output object for an unchanged contact.
            Assert.Same(bob, changed.Single(c => c.FirstName == "Bob"));
            Assert.Equal("5550133", changed.Single(c => c.FirstName == "Grace").MobileTelephoneNumber);

            // Refresh reads everything again and builds new output objects, hence NotSame.
            Assert.Equal("changed", host.Next(source.Refresh));
            Assert.NotSame(bob, source.GetLatest().Cast<ContactOutput>().Single(c => c.FirstName == "Bob"));
        }

        [Fact]
        public void ConnectionsBeyondOnePageAreAllRead()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            host.OAuth2Params = SignIn(host);
            // The lock keeps these additions from interleaving with the server's use of its state.
            lock (server.State.Sync)
                for (int i = 0; i < 1000; i++)
                    Json.List(server.State.Google, "people").Add(new JsonObject { ["resourceName"] = "people/p" + i });
            using var source = new ContactsSourceGoogle(host, host, host);
            Assert.Equal("changed", host.Next(source.BeginSync));
            var first = source.GetLatest();
            Assert.Equal(1002, first.Count);

            // The last page brought the sync token, so the next pass reads only the change.
            server.State.RemovePerson("people/c2");
            Assert.Equal("changed", host.Next(source.BeginSync));
            // ContactOutput does not override Equals, so this compares references: the same
            // objects, in the same order, minus c2.
            Assert.Equal(first.Cast<ContactOutput>().Where(c => c.Key != "people/c2"), source.GetLatest());
        }

        [Fact]
        public void AnExpiredAccessTokenIsRenewedFirst()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            host.OAuth2Params = SignIn(host);
            host.OAuth2Params.AccessToken = "expired";
            // An expiry a minute in the past forces renewal before any contacts are read.
            host.OAuth2Params.TokenExpiry = DateTime.Now.AddMinutes(-1);
            using var source = new ContactsSourceGoogle(host, host, host);
            Assert.Equal("changed", host.Next(source.BeginSync));
            Assert.Equal(2, source.GetLatest().Count);
            // Renewal replaced the access token with one the server issued.
            Assert.Contains(host.OAuth2Params.AccessToken, server.State.GoogleAccessTokens.Keys);
        }

        [Fact]
        public void RejectedCredentialsDisableTheSource()
        {
            using var server = new StandInHost();
            var host = NewHost(server);
            // Neither token is known to the server; the expiry lies an hour ahead.
            host.OAuth2Params = new OAuth2Parameters { AccessToken = "forged", RefreshToken = "forged", TokenExpiry = DateTime.Now.AddHours(1) };
            using var source = new ContactsSourceGoogle(host, host, host);
            Assert.Equal("PermanentFailure", host.Next(source.BeginSync));
            // The permanent failure turns the Google source off and clears the credentials on the
            // host.
            Assert.False(host.UseGoogle);
            Assert.Null(host.OAuth2Params);
        }
    }
}
