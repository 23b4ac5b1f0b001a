/*
 * Tests for the historian database and the licence registry file, both stored in the redirected
 * application-data folder. The tag test logs samples out of time order and reads them back through
 * a new instance. The alarm test mixes closed and still-open alarms to check ordering, filtering
 * and what a purge keeps. The registry test checks appending, the backup copy and how a corrupt
 * file is read.
 */
using JalriTo.Core.Business;
using JalriTo.Core.Historian;
using Xunit;

namespace JalriTo.Tests;

public class HistorianStoreTests
{
    [Fact]
    public void TagHistory_IsQueriedWithInclusiveBoundsInAscendingOrder()
    {
        var store = new HistorianStore();
        Assert.True(File.Exists(Path.Combine(TestEnvironment.AppDataDir, "historian.db")));
        var t0 = new DateTime(2026, 1, 10, 8, 0, 0);
        // Samples are logged out of time order, with a second tag sharing one timestamp. An empty
        // batch must be accepted without error.
        store.LogTagValues(new[] { ("dev1|HR10", 3.0), ("dev1|HR11", 30.0) }, t0.AddMinutes(2));
        store.LogTagValues(new[] { ("dev1|HR10", 1.0) }, t0);
        store.LogTagValues(new[] { ("dev1|HR10", 2.0) }, t0.AddMinutes(1));
        store.LogTagValues(new[] { ("dev1|HR10", 9.0) }, t0.AddMinutes(3));
        store.LogTagValues(Array.Empty<(string, double)>(), t0);

        // With bounds from t0 to t0+2 minutes inclusive, the result is 1, 2 and 3 in time order,
        // and 9 at t0+3 is left out.
        var rows = new HistorianStore().QueryTagHistory("dev1|HR10", t0, t0.AddMinutes(2));
        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, rows.Select(r => r.Value));
        Assert.Equal(t0, rows[0].Timestamp);
        Assert.Contains("dev1|HR11", store.GetLoggedTagNames());
    }

    [Fact]
    public void AlarmHistory_ListsClosedAlarmsNewestFirst_AndPurgeKeepsActiveOnes()
    {
        var store = new HistorianStore();
        var now = DateTime.Now;
        // The four alarms are: old and closed, old and still active, recent and closed, and open
        // now.
        long oldClosed = store.LogAlarmActivated("Antigo", "M0.1", now.AddDays(-40));
        store.LogAlarmDeactivated(oldClosed, now.AddDays(-39));
        long oldActive = store.LogAlarmActivated("Ainda ativo", "M0.2", now.AddDays(-40));
        long recent = store.LogAlarmActivated("Recente", "M0.3", now.AddMinutes(-5));
        store.LogAlarmDeactivated(recent, now.AddMinutes(-1));
        long open = store.LogAlarmActivated("Aberto", "M0.4", now);

        // Only closed alarms are listed, with the newest first, so the recent one comes before the
        // old one.
        var closed = store.QueryAlarmHistory(100);
        Assert.DoesNotContain(closed, e => e.Id == oldActive || e.Id == open);
        var ids = closed.Select(e => e.Id).ToList();
        Assert.True(ids.IndexOf(recent) < ids.IndexOf(oldClosed));
        Assert.Equal("M0.3", closed.First(e => e.Id == recent).PlcTag);

        // The 30-day purge removes the alarm closed 39 days ago. It keeps the one activated 40
        // days ago because that alarm is still open, and closing it afterwards makes it appear.
        store.PurgeOlderThan(30);
        store.LogAlarmDeactivated(oldActive, now);
        var after = store.QueryAlarmHistory(100);
        Assert.DoesNotContain(after, e => e.Id == oldClosed);
        Assert.Contains(after, e => e.Id == oldActive && e.DeactivatedAt != null);
        // The argument caps how many entries are returned.
        Assert.Single(store.QueryAlarmHistory(1));
    }
}

public class LicenseRegistryStoreTests
{
    private static string RegistryPath => Path.Combine(TestEnvironment.AppDataDir, "license_registry.json");

    [Fact]
    public void Registry_AppendsLoadsAndKeepsABackup_AndReadsACorruptFileAsEmpty()
    {
        if (File.Exists(RegistryPath)) File.Delete(RegistryPath);
        // The first append finds no earlier file, so there is nothing to back up yet.
        LicenseRegistryStore.Append(new LicenseRecord { LicenseId = "L1", Tier = "Pro", PointLimit = 500, CustomerName = "Usina A" });
        Assert.False(File.Exists(RegistryPath + ".bak"));
        LicenseRegistryStore.Append(new LicenseRecord { LicenseId = "L2", PointLimit = -1, Cancelled = true });

        var all = LicenseRegistryStore.LoadAll();
        Assert.Equal(new[] { "L1", "L2" }, all.Select(r => r.LicenseId));
        Assert.Equal("Usina A", all[0].CustomerName);
        Assert.True(all[1].IsUnlimited && all[1].Cancelled);
        Assert.True(File.Exists(RegistryPath + ".bak"));
        // The backup holds the file as it was before the second append, which is a single record.
        Assert.Single(System.Text.Json.JsonSerializer.Deserialize<List<LicenseRecord>>(File.ReadAllText(RegistryPath + ".bak"))!);

        // A corrupt file is read as an empty list instead of throwing.
        File.WriteAllText(RegistryPath, "{ não é json");
        Assert.Empty(LicenseRegistryStore.LoadAll());
    }
}
