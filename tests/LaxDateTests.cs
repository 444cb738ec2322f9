/*
 * Checks that a call record date, read while the process runs under a non-UTC local zone, can be
 * sent back as both query bounds and still match the same record. The test swaps TZ and restores
 * it in finally, because the zone belongs to the whole process.
 */
using System;
using System.Linq;
using Xunit;
using static Tests.StandInHost;

namespace Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test, which
    /// could otherwise see the swapped zone.
    /// </summary>
    [CollectionDefinition(nameof(TimeZoneCollection), DisableParallelization = true)]
    public class TimeZoneCollection
    {
    }

    /// <summary>
    /// Dates under a local time zone that is not UTC. The zone is the process's, so these tests
    /// run alone.
    /// </summary>
    [Collection(nameof(TimeZoneCollection))]
    public class LaxDateTests
    {
        [Fact]
        public void ADateReadFromTheServiceGoesBackAsTheSameNumber()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            // Without clearing the cache, TimeZoneInfo.Local would keep the zone read before TZ
            // changed.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.NotEqual(TimeSpan.Zero, TimeZoneInfo.Local.BaseUtcOffset);
                using var host = new StandInHost();
                var client = host.LoggedIn();
                var record = client.GetCallRecords(1, 10).Records.First(r => r.Id == 101);
                Assert.Equal(DateTimeKind.Local, record.Date.Value.Kind);
                var same = client.GetCallRecords(Ada, record.Date, record.Date, null, null, null);
                Assert.Equal(101, same.Records.Single().Id);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
