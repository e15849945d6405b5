/*
 * Checks that credit and ticket counts survive a save to and load from PlayerPrefs, and that a
 * server save carries values the server can decrypt with the session token. It also checks that
 * using a Lucky Time ticket reaches the server and its log, and that makecurrency groups
 * thousands. Each test first brings the game to a scene through the Play helper before it touches
 * GlobalManager's static fields.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Save and load through PlayerPrefs and the server.
public class SaveTests
{
    [Fact]
    public void LocalSaveThenLocalLoadRoundTripsThroughPlayerPrefs()
    {
        Play.Lobby();
        GlobalManager.credit = 123456;
        GlobalManager.lst = 7;
        GlobalManager.gm.localSave(false);
        // Zeroing the fields after the save means the asserts below can only pass if localLoad
        // brought the values back from storage.
        GlobalManager.credit = 0;
        GlobalManager.lst = 0;

        GlobalManager.gm.localLoad(false);

        Assert.Equal(123456UL, GlobalManager.credit);
        Assert.Equal(7, GlobalManager.lst);
        // The stored credit is checked as its raw PlayerPrefs string, so it is kept as decimal
        // text.
        Assert.Equal("123456", PlayerPrefs.GetString("credit"));
    }

    [Fact]
    public void SaveSendsTheValuesEncryptedWithTheSessionToken()
    {
        Play.Lobby();
        // The round trip covers a one-digit value, a 16-digit value and the largest ulong as text,
        // before a real save depends on it.
        foreach (string s in new[] { "7", "1234567890123456", "18446744073709551615" })
            Assert.Equal(s, GameServer.Server.Decrypt(GlobalManager.gm.Encrypt(s), GlobalManager.token));
        GlobalManager.credit = 7654321; GlobalManager.lst = 12; GlobalManager.fst = 34; GlobalManager.gem = 56;
        GlobalManager.gm.localSave(true);
        // A save with true reaches the server later, so the server's user record is polled instead
        // of read once.
        Play.Until(() => Play.User.coin == 7654321);
        Assert.Equal(new[] { 12, 34, 56 }, new[] { Play.User.lst, Play.User.fst, Play.User.gem });
    }

    [Fact]
    public void TicketUseTellsTheServerAndLogsIt()
    {
        Play.Stage();
        int lst = Play.User.lst, logs = Play.Server.LogEntries().Count;
        Play.Do("Managers Btn_LuckyTime");
        // Only log entries added after the snapshot count, so an older lst entry cannot satisfy
        // the wait.
        Play.Until(() => Play.User.lst == lst - 1 && Play.Server.LogEntries().Skip(logs).Any(e => e.stage == "Slot" && e.type == "lst" && e.val == "1"));
    }

    [Fact]
    public void MakecurrencyGroupsThousands()
    {
        Play.Start();
        // The last case shows that a fractional part such as ".50" is kept while the integer part
        // is grouped.
        Assert.Equal(new[] { "0", "999", "1,000", "1,234,567", "1,234.50" }, new[] { "0", "999", "1000", "1234567", "1234.50" }.Select(GlobalManager.gm.makecurrency));
    }
}
