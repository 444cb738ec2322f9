using System;
using Pritenex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What LaxClient settles without asking the service: the install id and the input checks.
    /// </summary>
    public class LaxClientInputTests
    {
        // Nothing listens here; every call below must fail before a request is sent.
        private static LaxClient NewClient() => new LaxClient(new Uri("http://localhost:9/"), "key");

        [Fact]
        public void InstallIdIsMadeOnceAndKept()
        {
            string first = LaxClient.GetInstallId();
            Assert.NotEqual(Guid.Empty, Guid.Parse(first));
            Assert.Equal(first, LaxClient.GetInstallId());
        }

        [Fact]
        public void InputChecksThrowBeforeAnyRequest()
        {
            var client = NewClient();
            Assert.Throws<NullReferenceException>(() => client.LoginUser("", "secret", "device", null));
            Assert.Throws<NullReferenceException>(() => client.LoginUser("5550100", null, "device", null));
            Assert.Throws<ArgumentNullException>(() => client.BlockNumber(null));
            Assert.Throws<ArgumentException>(() => client.ExchangeGoogleCodeForAccessToken("", "verifier", "https://callback.example", out _, out _, out _));
            Assert.False(client.IsLoggedIn());
        }
    }
}
