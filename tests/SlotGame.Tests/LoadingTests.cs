/*
 * Boots the start scene with Play.Start and checks what sign-in leaves behind: the session cookie
 * and token, the VIP, shop and daily-bonus lists, the promotion image saved under the data path,
 * and the name shown in the lobby. One test moves a server resource aside to make a download fail,
 * then puts it back. Steps holds helpers other test classes share: Restart edits the guest's
 * server record between two starts on one data folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Sign-in and load from scene 0.
public class LoadingTests
{
    [Fact]
    public void GoogleRefusedGuestLoginLoadsAllIntoTheLobby()
    {
        Play.Start();
        Play.Until(() => Play.Active("GuestPanel"));
        // The cookie and token are already set when the guest panel appears, so the session exists
        // before any sign-in choice.
        Assert.Matches("^PHPSESSID=", GlobalManager.cookie["Cookie"]);
        Assert.Equal(32, GlobalManager.token.Length);
        Play.Do("Managers Btn_GuestLogin");
        Play.Until(() => Engine.LoadedScene == 1);
        Assert.Equal(7, Shop.vip_bonus.Count);
        Assert.Equal("coin_promotion", GlobalManager.prmt_id);
        Assert.True(File.Exists(Path.Combine(Engine.DataPath, "prmt_01.png")));
        Assert.Equal(11, Shop.shop_list.Count);
        Assert.NotNull(GlobalManager.daily_bonus_list);
        Assert.Equal(GlobalManager.guestId, Play.User.userId);
        Play.Wait(0.1f);
        Assert.Equal(GlobalManager.guestId, Play.Text("NameTxt"));

        // An image that fails to download: loading goes on to the lobby, without the promotion.
        string image = Path.Combine(AppContext.BaseDirectory, "res", "prmt", "prmt_01.png");
        // Moving the server's promotion image away makes its download fail; finally moves it back
        // even if Lobby throws, so later tests still find it.
        File.Move(image, image + ".away");
        try { Play.Lobby(); }
        finally { File.Move(image + ".away", image); }
        Assert.False(Play.Active("PromotionPanel"));
        Assert.False(File.Exists(Path.Combine(Engine.DataPath, "prmt_01.png")));
    }

    [Fact]
    public void SecondStartSignsInAsTheSavedGuest()
    {
        string data = Play.NewData();
        Play.Lobby(data);
        string no = GlobalManager.userNo;
        Play.Start(data);
        // The assert inside the condition runs on every frame until the lobby loads, so a guest
        // panel shown even briefly fails the test.
        Play.Until(() => { Assert.False(Play.Active("GuestPanel")); return Engine.LoadedScene == 1; });
        Assert.Equal(no, GlobalManager.userNo);
    }

    [Fact]
    public void GoogleUserSignsInWithoutTheGuestPanel()
    {
        // The Google user is signed in before Start so the boot finds it; SignOut in finally puts
        // later tests back on the guest path.
        GooglePlayGames.PlayGamesPlatform.SignInUser("g-7", "Gamer", "g@example.com");
        try
        {
            Play.Start();
            Play.Until(() => { Assert.False(Play.Active("GuestPanel")); return Engine.LoadedScene == 1; });
            Play.Wait(0.1f);
            Assert.Equal("g-7", Play.User.userId);
            Assert.Equal("Gamer", Play.Text("NameTxt"));
        }
        finally { GooglePlayGames.PlayGamesPlatform.SignOut(); }
    }
}

// Steps several test classes share.
static class Steps
{
    // A guest's lobby, the server's record changed, then a new start on the same data (a day later if asked).
    public static void Restart(Action<GameServer.UserState> change, bool nextDay = false, string data = null)
    {
        data ??= Play.NewData();
        Play.Lobby(data);
        change(Play.User);
        Play.Start(data);
        // Set after Start, which resets ClockOffset to zero and would otherwise undo it.
        if (nextDay) Play.Server.ClockOffset = TimeSpan.FromDays(1);
        Play.Until(() => Engine.LoadedScene == 1);
        Play.Wait(0.1f);
    }

    public static string Money(ulong v) { return GlobalManager.gm.makecurrency(v.ToString()); }
}
