/*
 * Drives the lobby by typed commands, starting from a new guest or from Steps.Restart after an
 * edit to that guest's server record, then reads the shown texts, images and active panels.
 * Several tests change Play.User, the server's copy, and rely on a later step that makes the lobby
 * fetch it again. Amounts are checked as the formatted strings the lobby shows. Server answers
 * take real time, so most checks wait in Play.Until.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The lobby's parts, and the rules they rest on.
public class LobbyTests
{
    /// <summary>
    /// Builds a day slot path such as Panel/Day1_Off; Play.Find matches it against the end of each
    /// object's full path.
    /// </summary>
    static string Day(int d, string part) { return "Panel/Day" + d + part; }

    [Fact]
    public void LobbyShowsCreditsAndReloadsThemFromTheServer()
    {
        Play.Lobby();
        // A new guest starts with 1,000,000 coins and 3 lucky tickets.
        Assert.Equal("1,000,000", Play.Text("Top/CoinsTxt"));
        Assert.Equal("3", Play.Text("Top/LuckyTicketTxt"));
        Play.Do("Managers Btn_GiftBox");
        Play.Until(() => Play.Active("GiftBoxPanel"));
        var u = Play.User;
        // The record is edited on the server while the gift box is open; closing the box makes the
        // lobby fetch it again, so the new values appear.
        u.coin = 1234567; u.gem = 12345; u.lst = 100; u.fst = 99;
        Play.Do("Managers GiftBox.Btn_Close");
        Play.Until(() => Play.Text("Top/CoinsTxt") == "1,234,567");
        // Counts above 99 are capped in the text: lst 100 reads 99+, while fst 99 reads 99.
        Assert.Equal(new[] { "12,345", "99+", "99" }, new[] { "GemsTxt", "LuckyTicketTxt", "FreeTicketTxt" }.Select(t => Play.Text("Top/" + t)));
    }

    [Fact]
    public void DailyBonusCollectMarksTheDayAndRollsTheCoins()
    {
        Play.Lobby();
        Assert.Equal("Enjoy x1 bonus now you are VIP Level 1", Play.Text("BonusTxt"));
        Assert.Equal("1,000,000", Play.Text(Day(5, "_On/AmountTxt")));
        Assert.True(Play.Active(Day(1, "_Select")));
        Assert.False(Play.Active(Day(1, "_Off")));
        // Collecting marks day 1 Off at once; the panel closes within 1.3 seconds and the coins
        // end at 1,000,000 + 100,000.
        Play.Do("Managers DailyBonus.Btn_Collect");
        Assert.True(Play.Active(Day(1, "_Off")));
        Play.Wait(1.3f);
        Assert.False(Play.Active("DailyBonusPanel"));
        Play.Until(() => GlobalManager.credit == 1100000 && Play.Text("Top/CoinsTxt") == "1,100,000");
        // A gain smaller than a frame's step still ends on the final amount.
        Play.Wait(1);
        Play.Get<RollingNumber>().StartRollingCoin(1000, 1010);
        // The first text that differs from 1,000 must already be 1,010, so a 10-coin gain cannot
        // pass through amounts in between.
        Play.Until(() => Play.Text("Top/CoinsTxt") != "1,000");
        Assert.Equal("1,010", Play.Text("Top/CoinsTxt"));
    }

    // The server's count after the next day's sign-in folds into days 1..5.
    [Theory]
    [InlineData(6, 2)]
    [InlineData(9, 5)]
    public void DailyBonusDayFoldsIntoFiveDaysTimesVip(int countBefore, int day)
    {
        // nextDay moves the server clock a day ahead, so this sign-in counts as a new day. With
        // vip 1000, day 2 shows 400,000.
        Steps.Restart(u => { u.daily_cnt = countBefore; u.vip = 1000; }, nextDay: true);
        Assert.True(Play.Active("DailyBonusPanel"));
        Assert.Equal("400,000", Play.Text(Day(2, "_On/AmountTxt")));
        for (int d = 1; d <= 5; d++)
        {
            // Example: count 6 gives day 2, so day 1 is Off, day 2 is Select, and days 3 to 5 are
            // neither; count 9 gives day 5, with days 1 to 4 Off.
            Assert.Equal(d < day, Play.Active(Day(d, "_Off")));
            Assert.Equal(d == day, Play.Active(Day(d, "_Select")));
        }
    }

    [Fact]
    public void GiftBoxPagesTakeOneAndTakeAll()
    {
        Play.Lobby();
        Play.Until(() => Play.Active("GiftNew"));
        Play.Until(() => !Play.Active("GiftNew"));
        Play.Do("Managers Btn_GiftBox");
        Play.Until(() => Play.Active("GiftBoxPanel"));
        // A new guest has 10 gifts. The first page shows eight of them (Item0 to Item7), with Next
        // but no Prev; item 0 is worth 100,000 coins and item 1 is a lucky ticket.
        Assert.Equal("Total 10 Items", Play.Text("CountTxt"));
        Assert.True(Play.Active("ItemBG/Item7") && Play.Active("NextBtn") && !Play.Active("PrevBtn"));
        Assert.Equal("100,000", Play.Text("ItemBG/Item0/Txt"));
        Assert.Equal("GiftLuckyTicket", Play.Image("ItemBG/Item1/Image").sprite.name);
        ulong coin = Play.User.coin;
        // Taking item 0 adds 100,000 to the server's coin and marks the item as taken on the page;
        // the count drops to 9.
        Play.Do("Managers Btn_GiftBoxTakeItem 0");
        Play.Until(() => Play.Active("ItemBG/Item0/OkayImage"));
        Assert.Equal("Total 9 Items", Play.Text("CountTxt"));
        Assert.Equal(coin + 100000, Play.User.coin);
        // With 9 gifts left and eight per page, page two holds one item, so only Item0 shows and
        // Next is gone.
        Play.Do("Managers Btn_GiftBoxPrevOrNext true");
        Play.Until(() => Play.Active("PrevBtn"));
        Assert.True(Play.Active("ItemBG/Item0") && !Play.Active("ItemBG/Item1") && !Play.Active("NextBtn"));
        Play.Do("Managers Btn_GiftBoxPrevOrNext false");
        Play.Until(() => !Play.Active("PrevBtn") && Play.Active("NextBtn") && Play.Active("ItemBG/Item7"));
        Play.Do("Managers Btn_GiftBoxTakeItemAll");
        Play.Until(() => Play.Text("CountTxt") == "Total 0 Items");
        Assert.True(!Play.Active("ItemBG/Item0") && !Play.Active("NextBtn") && Play.User.gifts.Count == 0);
        Play.Do("Managers GiftBox.Btn_Close");
        Assert.False(Play.Active("GiftBoxPanel"));
        // Closing the box reloads the credit, which then matches the server's coin after every
        // gift was taken.
        Play.Until(() => GlobalManager.credit == Play.User.coin);
    }

    // Eight gifts a page: eight make one page, nine make two.
    [Fact]
    public void GiftBoxPageCountRoundsUp()
    {
        Play.Lobby();
        // Ten gifts less two leave eight, which is exactly one page.
        Play.User.gifts.RemoveRange(8, 2);
        Play.Do("Managers Btn_GiftBox");
        Play.Until(() => Play.Active("ItemBG/Item7"));
        Assert.False(Play.Active("NextBtn"));
        Play.Do("Managers GiftBox.Btn_Close");
        // A ninth gift needs a second page; the box is reopened so the list is fetched again.
        Play.User.gifts.Add(new GameServer.Gift { no = 99999, itemNo = 4, quantity = 1 });
        Play.Do("Managers Btn_GiftBox");
        Play.Until(() => Play.Active("NextBtn"));
    }

    [Fact]
    public void GiftBoxInMaintenanceSaysSo()
    {
        Play.Lobby();
        // With maintenance on, the gift box request is answered by the shop's result popup, and
        // the box does not open.
        Play.Server.Maintenance = true;
        Play.Do("Managers Btn_GiftBox");
        Play.Until(() => Play.Active("ShopManager/Result"));
        Assert.Equal("Service maintenance.", Play.Text("Result/Descryption"));
        Assert.False(Play.Active("GiftBoxPanel"));
    }

    [Fact]
    public void TimeBonusWheelPaysTimesVipAndRestartsTheWait()
    {
        Steps.Restart(u => u.vip = 1000);
        // The wheel is used only once the countdown reads zero and the TimeBonusOff cover is gone.
        Play.Until(() => Play.Text("TimeTxt") == "00:00:00" && !Play.Active("TimeBonusOff"));
        var w = Play.Find("TimeBonus").GetComponent<I2.MiniGames.MiniGame>();
        // Only reward 6 has weight, so the spin always lands on it: 1.00M times VIP 2 gives 2.00M.
        for (int i = 0; i < 10; i++) w._Rewards[i].Probability = i == 6 ? 1 : 0;
        ulong credit = GlobalManager.credit;
        // Collecting adds one OneSignal ids request, which is checked at the end.
        int pushes = OneSignal.idsAvailableRequests;
        Play.Do("TimeBonus ValidateRound");
        Play.Until(() => Play.Active("TimeBonusResult"));
        Assert.Equal(new[] { "1.00M", "2", "2.00M" }, new[] { "GetTxt", "VIPTxt", "TotalTxt" }.Select(t => Play.Text("TimeBonusResult/" + t)));
        Assert.Equal("RewardCoin", Play.Image("TimeBonusResult/Img1").sprite.name);
        Play.Do("Managers TimeBonus.Btn_Collect");
        // The credit rises as soon as Collect is pressed; the server's coin and the rolling text
        // catch up later, so those are waited for.
        Assert.Equal(credit + 2000000, GlobalManager.credit);
        Play.Until(() => Play.User.coin == credit + 2000000 && Play.Text("Top/CoinsTxt") == Steps.Money(credit + 2000000));
        // The wait restarts at three hours, so shortly after collecting, the timer reads 02:59:5x
        // with the cover back.
        Play.Until(() => Play.Text("TimeTxt").StartsWith("02:59:5") && Play.Active("TimeBonusOff"));
        Assert.Equal(pushes + 1, OneSignal.idsAvailableRequests);
    }

    [Fact]
    public void TimeBonusCountdownReadsHoursMinutesSeconds()
    {
        // 36307.5 s is 10 h 5 min 7.5 s, so the timer starts at 10:05:07; the 10:05:0 prefix
        // allows a few seconds to pass before the check.
        Steps.Restart(u => u.timeBonusReady = DateTime.Now.AddSeconds(36307.5));
        Play.Until(() => Play.Text("TimeTxt").StartsWith("10:05:0"));
    }

    [Fact]
    public void UserInfoShowsVipAndGoogleLoginRestartsAsNewSignIn()
    {
        Steps.Restart(u => u.vip = 500);
        Play.Until(() => Play.Text("ProgVal") != "");
        Play.Do("Managers Btn_UserInfoOpen");
        // vip 500 out of the next level's 1,000 gives 500 / 1,000, a bar half full (0.5) and class
        // image 0.
        Assert.Equal(new[] { "500", "x1", "x10K", "500 / 1,000" }, new[] { "VipPoint", "CoinVal", "FstVal", "ProgVal" }.Select(t => Play.Text("UserInfoPanel/" + t)));
        Assert.Equal("VipClass0", Play.Image("UserInfoPanel/ClassImg").sprite.name);
        Play.Until(() => Play.Image("Progress").fillAmount == 0.5f);
        // Back from the benefit view returns to user info, while Close shuts both views.
        Play.Do("Managers Btn_MoreBenefitOpen");
        Play.Do("Managers Btn_MoreBenefitBack");
        Assert.True(!Play.Active("VipBenefit") && Play.Active("UserInfoPanel"));
        Play.Do("Managers Btn_MoreBenefitOpen");
        Play.Do("Managers Btn_MoreBenefitClose");
        Assert.False(Play.Active("VipBenefit") || Play.Active("UserInfoPanel"));
        Play.Do("Managers Btn_UserInfoOpen");
        Assert.True(Play.Active("GoogleLoginBtn"));
        // Google login clears the saved guestId and asks the app to quit, so the next start signs
        // in afresh.
        Play.Do("Managers Btn_GoogleLogin");
        Assert.Equal("", PlayerPrefs.GetString("guestId"));
        Play.Until(() => Engine.QuitRequested);
    }

    [Fact]
    public void UserInfoBarIsFullAtTheTopLevel()
    {
        // vip 300,000 is the top level: the text reads 300,000 / 300,000, the bar is full at 1,
        // and the class image is 6.
        Steps.Restart(u => u.vip = 300000);
        Play.Do("Managers Btn_UserInfoOpen");
        Play.Until(() => Play.Text("ProgVal") == "300,000 / 300,000");
        Assert.Equal(1f, Play.Image("Progress").fillAmount);
        Assert.Equal("VipClass6", Play.Image("UserInfoPanel/ClassImg").sprite.name);
    }

    [Fact]
    public void OptionsMuteTheSoundAndOpenTheAddresses()
    {
        Play.Lobby();
        Play.Do("Managers Btn_OptionOpen");
        // The first press mutes both sources and shows the sound-on button; a sound played while
        // muted does not start.
        Play.Do("Managers Btn_SoundOnOff");
        Play.Wait(0.05f);
        var snd = Play.Get<Sound>();
        Assert.True(Play.Active("SoundOnBtn") && snd.sourceMain.mute && snd.sourceBG.mute);
        snd.PlaySound(1);
        Assert.False(snd.sourceMain.isPlaying);
        Play.Do("Managers Btn_SoundOnOff");
        Play.Wait(0.05f);
        snd.PlaySound(1);
        Assert.True(Play.Active("SoundOffBtn") && !snd.sourceMain.mute && snd.sourceMain.isPlaying);
        // OpenURL calls are read from console output, which is swapped for a StringWriter and
        // restored in finally even if a click throws.
        var output = Console.Out;
        var seen = new StringWriter();
        Console.SetOut(seen);
        try { Play.Do("Managers Btn_Rate"); Play.Do("Managers Btn_Support"); }
        finally { Console.SetOut(output); }
        Assert.Contains("OpenURL: https://play.google.com/", seen.ToString());
        Assert.Contains("OpenURL: mailto:support@", seen.ToString());
        Play.Do("Managers Btn_OptionClose");
        Assert.False(Play.Active("OptionPanel"));
    }

    [Fact]
    public void OptionsAreRefusedWhileTheReelsSpin()
    {
        Play.Stage();
        // Options open while the reels are idle but are refused just after a spin starts.
        Play.Do("Managers Btn_OptionOpen");
        Assert.True(Play.Active("OptionPanel"));
        Play.Do("Managers Btn_OptionClose");
        Play.Do("Slot Btn_Spin");
        Play.Do("Managers Btn_OptionOpen");
        Assert.False(Play.Active("OptionPanel"));
    }

    [Fact]
    public void EscapeAsksToExitAndYesSavesAndQuits()
    {
        Play.Lobby();
        Play.Do("key Escape");
        Play.Wait(0.05f);
        Assert.True(Play.Active("ExitPanel") && Play.Active("ExitPopup"));
        // No is pressed on both the GlobalManager popup and the Managers panel, and both must be
        // closed afterwards.
        Play.Do("GlobalManager Btn_ShowExitPop_No");
        Play.Do("Managers Btn_ExitNo");
        Assert.False(Play.Active("ExitPanel") || Play.Active("ExitPopup"));
        // Yes saves and quits: the server's coin comes to equal the credit. QuitRequested is then
        // cleared so the Managers Yes is checked on its own.
        Play.Do("GlobalManager Btn_ShowExitPop_Yes");
        Assert.True(Engine.QuitRequested);
        Play.Until(() => Play.User.coin == GlobalManager.credit);
        Engine.QuitRequested = false;
        Play.Do("Managers Btn_ExitYes");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void PromotionShowsItsImageAndBuyNowReachesTheShop()
    {
        Play.Lobby();
        Assert.True(Play.Active("PromotionPanel"));
        Assert.NotNull(Play.Image("PromotionPanel/Image").sprite.texture);
        // Buy Now goes through a shop purchase; the purchase is declined here, the failure shows
        // in the shop result, and the promotion closes.
        Play.Do("Managers Btn_BuyNow");
        Play.Until(() => Play.Active("ShopManager/Result"));
        Assert.Equal("Purchase failed: PaymentDeclined", Play.Text("Result/Descryption"));
        Assert.False(Play.Active("PromotionPanel"));
    }

    [Fact]
    public void PromotionClosedStaysAwayForTheDay()
    {
        string data = Play.NewData();
        Play.Lobby(data);
        // Once closed, the promotion stays hidden after a restart on the same data folder; Start
        // also resets the server clock, so this is still the same day.
        Play.Do("Managers Promotion.Btn_Close");
        Assert.False(Play.Active("PromotionPanel"));
        Play.Start(data);
        Play.Until(() => Engine.LoadedScene == 1);
        Assert.False(Play.Active("PromotionPanel"));
    }

    [Fact]
    public void PromotionBoughtAnswersAlreadyAndStaysAway()
    {
        string data = Play.NewData();
        Play.Lobby(data);
        // Once marked bought on the server, Buy Now answers with the already-bought message, and
        // the promotion no longer appears after a restart.
        Play.Server.MarkPromotionBought(GlobalManager.userNo);
        Play.Do("Managers Btn_BuyNow");
        Play.Until(() => Play.Text("Result/Descryption") == "You Have Promotion Items Already. Thank you.");
        Assert.True(Play.Active("ShopManager/Result"));
        Play.Start(data);
        Play.Until(() => Engine.LoadedScene == 1);
        Assert.False(Play.Active("PromotionPanel"));
    }

    [Fact]
    public void EnteringAGameLoadsTheFiveTablesAndTheStage()
    {
        Play.Lobby();
        // A table that fails to download ends the launch in the lobby.
        Play.Returns("Managers LoadScene 3");
        Assert.False(Play.Active("ShopManager/Loading"));
        Assert.Equal(1, Engine.LoadedScene);
        // Loading shows 90% as soon as the command returns, with every table already in memory:
        // each list has as many rows as its CSV has non-empty lines, and no CSV is written under
        // the data path.
        Play.Do("Managers LoadScene 2");
        Assert.True(Play.Active("ShopManager/Loading"));
        Assert.Equal("90%", Play.Text("Loading/Percent"));
        string res = Path.Combine(AppContext.BaseDirectory, "res", "math", "2");
        int Rows(string t) { return File.ReadAllLines(Path.Combine(res, t + ".csv")).Count(l => l.Length > 0); }
        Assert.Equal(new[] { Rows("NormalMath"), Rows("FreeSpinMath"), Rows("LuckySpinsMath"), Rows("LuckyTimeMath"), Rows("BonusMath") },
            new[] { GlobalManager.normalMathData.Count, GlobalManager.freeSpinMathData.Count, GlobalManager.luckySpinsMathData.Count, GlobalManager.luckyTimeMathData.Count, GlobalManager.bonusMath.Count });
        Assert.Empty(Directory.GetFiles(Engine.DataPath, "*.csv"));
        Play.Until(() => Engine.LoadedScene == 2 && Play.Active("SpinBtn"));
    }
}
