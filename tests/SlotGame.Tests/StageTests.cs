/*
 * Exercises the slot stage from button handlers to screen text, credit and server records. It
 * covers bet steps and their locks, spins and line pays, auto spin, Free Spins and Lucky Time
 * tickets, the lucky meter, the bonus box pick, ads and refill, the pay table, leaving for the
 * lobby, Escape, going offline and visual effects. Most tests first narrow a math table with
 * Reel.Keep so that every spin lands on a known window. Each spin's window is then read back from
 * the cell sprites and its pay is recomputed with Reel.LineWin to check the credit. Time moves
 * only through Play.Wait, Play.Until and Reel.Till, and server effects are polled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The slot stage, from its handlers to what a person sees and the server stores.
public class StageTests
{
    /// <summary>
    /// The scene's Stage component, read for the Lucky Time and Lucky Spins flags and counters.
    /// </summary>
    static Stage St { get { return Play.Get<Stage>(); } }

    [Fact]
    public void BetsStepAndAreRefusedDuringSpinsAutoSpinAndFreeSpins()
    {
        Play.Stage();
        // Keeps only the normal table's rows for ids 1 and 2, renumbered 1 and 2, so every spin
        // lands on one of two known windows.
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        Assert.Equal("20", Play.Text("Bottom/TotalBetTxt"));
        Play.Do("Managers Btn_PlusBet");
        Play.Do("Managers Btn_PlusBet");
        // The steps trace as 20, then 40, then 100, and MinusBet from 100 gives 40, so the levels
        // are not evenly spaced.
        Assert.Equal("100", Play.Text("Bottom/TotalBetTxt"));
        Play.Do("Managers Btn_MinusBet");
        Assert.Equal("40", Play.Text("Bottom/TotalBetTxt"));
        Play.Do("Managers Btn_MaxBet");
        Assert.Equal("20,000", Play.Text("Bottom/TotalBetTxt"));

        // Every bet press from here on happens during a spin, an auto spin or free spins, so all
        // of them must be refused and the bet must stay at the 20,000 maximum.
        Play.Do("Slot Btn_Spin");
        Play.Do("Managers Btn_MinusBet");
        Reel.Rest();
        Play.Do("Slot Btn_AutoSpin");
        Play.Do("Managers Btn_MinusBet");
        Play.Do("Slot Btn_AutoSpinStop");
        Reel.Rest();
        Play.Do("Managers Btn_FreeSpins");
        Play.Do("Managers Btn_MinusBet");
        Play.Do("Managers Btn_PlusBet");
        Assert.Equal("20,000", Play.Text("Bottom/TotalBetTxt"));
        // The per-line value is checked as well, so a refused press cannot change the bet behind
        // an unchanged total.
        Assert.Equal(1000, Play.Slot.refs.credits.betsPerLineValue);
    }

    [Fact]
    public void SpinTakesTheBetShowsATableWindowAndPaysItsLinesWithTheCoinFlight()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        // This counts the "coin" log entries already at 20, so by the end every spin of the loop
        // must have added one more.
        int logged = Reel.Bets("20");
        ulong before, won;
        int spins = 0;
        do
        {
            // The loop fails instead of running forever if no win comes within 30 spins.
            Assert.True(spins++ < 30, "no win in 30 spins");
            before = Reel.Credit;
            Play.Do("Slot Btn_Spin");
            // The bet of 20 leaves the credit and the top bar at once, before the reels stop.
            Assert.Equal(before - 20, Reel.Credit);
            Assert.Equal(Reel.Cur(before - 20), Play.Text("Top/CoinsTxt"));
            Reel.Rest();
            int[,] w = Reel.Window();
            // The test fails unless the window shown is exactly one kept table's window.
            Reel.IdOf(GlobalManager.normalMathData, w);
            // A total bet of 20 plays at a line bet of 1.
            won = Reel.LineWin(w, 1);
            // Once the reels rest, the credit already includes the win, while the top bar still
            // counts up to it.
            Assert.Equal(before - 20 + won, Reel.Credit);
            Assert.Equal(Reel.Cur(won), Play.Text("Bottom/WinTxt"));
        } while (won == 0);

        Assert.True(Play.Active("CoinFlight"));
        // The coin text climbs over frames: it must show a value above the post-bet credit but
        // below the final credit before the flight ends.
        Play.Until(() => Reel.Num("Top/CoinsTxt") > before - 20);
        Assert.True(Reel.Num("Top/CoinsTxt") < Reel.Credit);
        Play.Until(() => Reel.Num("Top/CoinsTxt") == Reel.Credit && !Play.Active("CoinFlight"));
        // Server logs arrive asynchronously, so the count is polled until there is one entry per
        // spin.
        Play.Until(() => Reel.Bets("20") >= logged + spins);
    }

    [Fact]
    public void AutoSpinRunsUntilStopped()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        Play.Do("Slot Btn_AutoSpin");
        Assert.True(Play.Active("AutoStopBtn") && !Play.Active("SpinBtn"));
        // Six game seconds of stepped frames must contain at least three separate starts of a spin
        // with no input.
        Assert.True(Reel.CountSpins(6) >= 3);
        Play.Do("Slot Btn_AutoSpinStop");
        Assert.True(Play.Active("SpinBtn") && !Play.Active("AutoStopBtn"));
        // After the stop, four seconds must pass with no new spin.
        Assert.Equal(0, Reel.CountSpins(4));
    }

    [Fact]
    public void FreeSpinsTicketGivesTenSpinsAtItsBetThenReturnsAndWithoutTicketOpensTheShop()
    {
        Play.Stage();
        // Only id 3 of the free-spin table is kept, so all ten free spins show the same window.
        Reel.Keep(GlobalManager.freeSpinMathIds, GlobalManager.freeSpinMathData, 3);
        // Two steps take the total bet to 100, which is a line bet of 5, the value the final
        // credit check passes to LineWin.
        Play.Do("Managers Btn_PlusBet");
        Play.Do("Managers Btn_PlusBet");
        ulong credit = Reel.Credit;
        int fst = GlobalManager.fst;
        Play.Do("Managers Btn_FreeSpins");
        Assert.Equal(fst - 1, GlobalManager.fst);
        Assert.Equal((fst - 1).ToString(), Play.Text("FreeSpinsBtn/Count"));
        Assert.Equal("10", Play.Text("FreeSpinsBtn/TimeCount"));
        // The counter falls from 10 to 9 after the first spin, and a fill of 0.1 records one of
        // ten spins used.
        Reel.Till(() => Play.Text("FreeSpinsBtn/TimeCount") == "9");
        Assert.Equal(0.1f, Play.Image("FreeSpinsBtn").fillAmount, 4);
        Reel.Rest();
        int[,] w = Reel.Window();
        // Keep renumbered the single kept id to 1.
        Assert.Equal(1, Reel.IdOf(GlobalManager.freeSpinMathData, w));
        // Free spins have ended when the counter text clears and the last spin has stopped.
        Reel.Till(() => Play.Text("FreeSpinsBtn/TimeCount") == "" && Play.Slot.state != SlotState.spinning);
        Assert.Equal(1f, Play.Image("FreeSpinsBtn").fillAmount);
        // Ten free spins of the same window each pay LineWin(w, 5), and no bet is taken.
        Assert.Equal(credit + 10 * Reel.LineWin(w, 5), Reel.Credit);
        Assert.False(Play.Slot.bFreeSpin);
        Play.Until(() => Play.User.fst == fst - 1);

        // With no tickets saved, the same button opens the shop on its ticket section instead of
        // starting free spins.
        GlobalManager.fst = 0;
        GlobalManager.gm.localSave(false);
        Play.Do("Managers Btn_FreeSpins");
        Assert.True(Play.Active("ShopManager/ShopPanel"));
        Assert.Equal("ticket", Play.Text("ShopPanel/Title"));
    }

    [Fact]
    public void LuckyTimeCountsSixtySecondsFromTheFirstSpinThenResets()
    {
        Play.Stage();
        int lst = GlobalManager.lst;
        Play.Do("Managers Btn_LuckyTime");
        Assert.True(Play.Active("LuckyTimeEffect"));
        Assert.Equal("60'", Play.Text("LuckyTimeEffect/Text"));
        Assert.Equal((lst - 1).ToString(), Play.Text("LuckyTimeBtn/Count"));
        Play.Until(() => Play.User.lst == lst - 1);
        // Two seconds without a spin leave the counter at 60, so the countdown starts only at the
        // first spin.
        Play.Wait(2);
        Assert.Equal("60", Play.Text("LuckyTimeBtn/TimeCount"));

        ulong before = Reel.Credit;
        Reel.Spin();
        int[,] w = Reel.Window();
        Reel.IdOf(GlobalManager.luckyTimeMathData, w);
        // During Lucky Time a spin still costs 20, and its window comes from the Lucky Time table
        // at a line bet of 1.
        Assert.Equal(before - 20 + Reel.LineWin(w, 1), Reel.Credit);
        Play.Wait(3);
        int left = int.Parse(Play.Text("LuckyTimeBtn/TimeCount"));
        // At least three seconds have passed since the spin started, so 55 to 58 seconds remain.
        Assert.InRange(left, 55, 58);
        // The fill is the elapsed share of 60 seconds; for example, 57 left gives 3/60 = 0.05.
        Assert.Equal((60 - left) / 60f, Play.Image("LuckyTimeBtn").fillAmount, 4);
        var bg = Play.Get<Sound>().sourceBG;
        Assert.True(bg.isPlaying && bg.clip.name == "Clip20");

        // Waiting out the remaining seconds ends Lucky Time, and Until covers the last frames.
        Play.Wait(left);
        Play.Until(() => !Play.Active("LuckyTimeEffect"));
        Assert.Equal("", Play.Text("LuckyTimeBtn/TimeCount"));
        Assert.False(St.useLuckyTimeMath || St.luckyTimeUsed || Play.Slot.isLuckyTimeStarted);
        // The counter is back at 60, ready for the next ticket.
        Assert.Equal(60, St.luckyTimeCount);

        GlobalManager.lst = 0;
        GlobalManager.gm.localSave(false);
        Play.Do("Managers Btn_LuckyTime");
        Assert.Equal("ticket", Play.Text("ShopPanel/Title"));
        Assert.True(Play.Active("ShopManager/ShopPanel"));
    }

    [Fact]
    public void LuckyMeterFillsBySpinsAndAdsThenGivesTenLuckySpins()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        var bar = Play.Image("LuckySpinPanel/ProgressBar");
        Reel.Spin();
        // One spin adds 0.005 to the meter.
        Assert.Equal(0.005f, bar.fillAmount, 4);
        for (int i = 0; i < 5; i++)
        {
            Assert.False(Play.Active("LuckySpinsEffect"));
            Play.Do("Managers Btn_WatchVideo");
            Play.Do("Managers Btn_GetCoinsClose");
            // Each ad watched and closed adds 0.2, so after five the meter is at 1.005 and the
            // lucky spins begin.
            Assert.Equal(0.005f + 0.2f * (i + 1), Play.Get<LuckySpins>().count, 4);
        }
        Assert.True(Play.Active("LuckySpinsEffect"));
        Assert.Equal("10", Play.Text("LuckySpinsEffect/Text"));

        for (int left = 9; left >= 0; left--)
        {
            ulong before = Reel.Credit;
            Reel.Spin();
            int[,] w = Reel.Window();
            Reel.IdOf(GlobalManager.luckySpinsMathData, w);
            // Lucky spins take no bet: the credit grows by exactly the window's pay at a line bet
            // of 1.
            Assert.Equal(before + Reel.LineWin(w, 1), Reel.Credit);
            // The bar drains a tenth per spin; the last value is checked after the loop.
            if (left > 0) Assert.Equal(left / 10f, bar.fillAmount, 4);
            Assert.Equal(left.ToString(), Play.Text("LuckySpinsEffect/Text"));
        }
        Assert.False(Play.Active("LuckySpinsEffect") || St.useLuckySpinsMath || Play.Slot.bLuckySpinStart);
        Assert.Equal(0f, bar.fillAmount);
    }

    [Fact]
    public void BonusSymbolsStartTheBoxPickAndClosePaysTheResult()
    {
        Play.Stage();
        // Only id 5 is kept: a window that starts the bonus and pays no line.
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 5);
        // One step makes the total bet 40, so the line bet is 2.
        Play.Do("Managers Btn_PlusBet");
        ulong before = Reel.Credit;
        Reel.Spin();
        Assert.Equal(0UL, Reel.LineWin(Reel.Window(), 2));
        Assert.True(Play.Active("BonusEffect") && Play.Slot.bBonusGame);
        // The box choice must appear between 3.9 and 4.1 seconds after the spin.
        Play.Wait(3.9f);
        Assert.False(Play.Active("BonusChoice"));
        Play.Wait(0.2f);
        Assert.True(Play.Active("BonusChoice") && !Play.Active("BonusEffect"));

        // Only the first three picks count; the fourth, box 5, stays closed.
        int[] picks = { 3, 0, 7, 5 };
        foreach (int b in picks) Play.Do("Managers PickBox " + b);
        Assert.False(Play.Active("Box5/Pts"));
        ulong bonus = (ulong)picks.Take(3).Sum(b => int.Parse(Play.Text("Box" + b + "/Pts")));
        Play.Wait(1.6f);
        // After the reveal, box 5 shows its points in red, as an unpicked box.
        Assert.Equal(new Color(1, 0, 0, 1), Play.Find("Box5/Pts").GetComponent<UnityEngine.UI.Text>().color);
        Assert.All(Enumerable.Range(0, 8), b => Assert.True(Play.Active("Box" + b + "/Pts")));
        Play.Wait(3);
        Assert.True(Play.Active("BonusResult"));
        Assert.Equal(bonus.ToString(), Play.Text("BonusResult/Bonus"));
        Assert.Equal("3", Play.Text("BonusResult/Multiplier"));
        // The coin payout is the bonus times the line bet of 2 times the multiplier of 3; for
        // example, a bonus of 150 shows as 900.
        Assert.Equal(Reel.Cur(bonus * 2 * 3), Play.Text("BonusResult/Coin"));

        Play.Do("Managers Btn_Close");
        Assert.False(Play.Active("BonusResult") || Play.Slot.bBonusGame);
        // Closing pays the bonus times 6 on top of the credit left after the bet of 40.
        Assert.Equal(before - 40 + bonus * 6, Reel.Credit);
    }

    [Fact]
    public void AdsPayByVipLevelFailToTheNoAdsPanelWaitForTheRoundAndRefillOpensShortOfCredit()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1);
        GlobalManager.vip_lv = 3;
        // At VIP level 3 the unit uses vip_bonus[2], so the index is the level minus one.
        ulong unit = 10000UL * (ulong)Shop.vip_bonus[2], before = Reel.Credit;
        Play.Do("Managers Btn_WatchVideo");
        ulong got = Reel.Credit - before;
        // The reward must be a whole number of units, from 10 to 100 units.
        Assert.True(got % unit == 0 && got >= 10 * unit && got <= 100 * unit, got + " coins");
        Assert.Equal(Reel.Cur(got), Play.Text("GetCoinPanel/CoinsTxt"));
        Assert.Equal(Reel.Cur(Reel.Credit), Play.Text("Top/CoinsTxt"));
        Play.Do("Managers Btn_GetCoinsClose");

        // A forced ad failure must open the no-ads panel instead of paying.
        Advertisement.SetNextResult(ShowResult.Failed);
        Play.Do("Managers Btn_WatchVideo");
        Assert.True(Play.Active("NoAdsPanel"));
        Play.Do("Managers Btn_ConsumedAllAdsClose");
        Assert.False(Play.Active("NoAdsPanel"));

        Play.Do("Slot Btn_Spin");
        before = Reel.Credit;
        // During a spin the ad button is not interactable and pays nothing; the reward comes once
        // the reels stop.
        Play.Do("Managers Btn_WatchVideo");
        Assert.Equal(before, Reel.Credit);
        Assert.False(Play.Find("AdBtn").GetComponent<UnityEngine.UI.Button>().interactable);
        Reel.Rest();
        Assert.True(Reel.Credit > before && Play.Active("GetCoinPanel"));
        Assert.True(Play.Find("AdBtn").GetComponent<UnityEngine.UI.Button>().interactable);

        // Id 1's window pays nothing, so one bet of 20 leaves the credit at 0.
        GlobalManager.credit = 20;
        Reel.Spin();
        Assert.Equal(0UL, Reel.Credit);
        Play.Do("Slot Btn_Spin");
        // With no credit the spin is refused, the refill panel opens and the slot stays idle.
        Assert.True(Play.Active("RefillPanel") && Play.Slot.state == SlotState.idle);
        Play.Do("Managers Btn_RefillClose");
        Assert.False(Play.Active("RefillPanel"));
    }

    [Fact]
    public void PayTableFirstTapStopsAutoSpinThenPagesWrapAndClose()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        Play.Do("Slot Btn_AutoSpin");
        Play.Do("Managers Btn_PayTableOpen");
        // The first tap during auto spin only stops it and does not open the table.
        Assert.False(Play.Slot.bAutoSpin || Play.Active("PayTablePanel"));
        Reel.Rest();
        Play.Do("Managers Btn_PayTableOpen");
        Assert.True(Play.Active("PayTablePanel"));
        var page = Play.Image("PayTablePanel/Image");
        Play.Do("Managers Btn_Pre");
        // Pre from the first page wraps to PayTable4, and Next from there wraps back to PayTable0.
        Assert.Equal("PayTable4", page.sprite.name);
        Play.Do("Managers Btn_Next");
        Assert.Equal("PayTable0", page.sprite.name);
        Play.Do("Managers Btn_Next");
        Assert.Equal("PayTable1", page.sprite.name);
        Play.Do("Managers Btn_PayTableClose");
        Assert.False(Play.Active("PayTablePanel"));
    }

    [Fact]
    public void BackToLobbyPausesNoResumesYesLoadsTheLobby()
    {
        Play.Stage();
        Reel.Spin();
        var main = Play.Get<Sound>().sourceMain;
        Play.Do("Managers Btn_BackToLobby");
        Assert.True(Play.Active("BackToLobbyPanel"));
        // Opening the back-to-lobby prompt stops game time and the main audio, and No restores
        // both.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(main.isPlaying);
        Play.Do("Managers Btn_BackToLobby_No");
        Assert.False(Play.Active("BackToLobbyPanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(main.isPlaying);

        Play.Do("Managers Btn_BackToLobby");
        Play.Do("Managers Btn_BackToLobby_Yes");
        // Yes loads scene 1, which is checked by the Lobby component appearing on Managers.
        Play.Until(() => Engine.LoadedScene == 1 && GameObject.Find("Managers").GetComponent<Lobby>() != null);
    }

    [Fact]
    public void EscapeClosesTheOpenPopupElseOpensBackToLobby()
    {
        Play.Stage();
        Play.Do("Managers Btn_OptionOpen");
        Play.Do("Managers Btn_PayTableOpen");
        Play.Do("Managers Btn_Shop coin");
        Assert.Equal("coin", Play.Text("ShopPanel/Title"));
        // Each Escape closes one popup, in this listed order.
        foreach (string popup in new[] { "PayTablePanel", "OptionPanel", "ShopManager/ShopPanel" })
        {
            Assert.True(Play.Active(popup));
            Play.Do("key Escape");
            Play.Wait(0.05f);
            Assert.False(Play.Active(popup), popup);
        }
        // Only once no popup is open does Escape open the back-to-lobby prompt, which pauses time.
        Assert.False(Play.Active("BackToLobbyPanel"));
        Play.Do("key Escape");
        Play.Wait(0.05f);
        Assert.True(Play.Active("BackToLobbyPanel"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void DeviceOfflineStopsTimeAndShowsTheConnectionPanelWhoseButtonRestarts()
    {
        Play.Stage();
        Play.Do("offline");
        Play.Until(() => Play.Active("GlobalManager/ConnResult"));
        // Going offline shows the connection panel and stops game time; its button asks the engine
        // to quit.
        Assert.Equal(0f, Time.timeScale);
        Play.Do("GlobalManager Btn_ConnectionRestartGame");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EffectsCycleAndRestoreColourEndWithTheirParticlesAndImageCloseIsRecorded()
    {
        Play.Stage();
        var bg = Play.Find("Background").GetComponent<SpriteRenderer>();
        Play.Do("Managers ChangeBGColor");
        Play.Wait(0.05f);
        Color first = bg.color;
        Play.Wait(0.05f);
        // The background changes colour away from white and keeps changing across frames, and
        // ResetBGColor returns it to white within 0.1 s.
        Assert.NotEqual(Color.white, first);
        Assert.NotEqual(first, bg.color);
        Play.Do("Managers ResetBGColor");
        Play.Wait(0.1f);
        Assert.Equal(Color.white, bg.color);

        GameObject drop = Play.Find("CoinDrop");
        // With OnlyDeactivate off, CoinDrop is destroyed after its particles end, while
        // FlareParticle remains, only inactive.
        drop.GetComponent<Paticle_Destroy>().OnlyDeactivate = false;
        drop.SetActive(true);
        Assert.True(Play.Active("FlareParticle"));
        Play.Wait(2.6f);
        Assert.False(Play.Active("FlareParticle"));
        Assert.NotNull(Play.Find("FlareParticle"));
        Assert.Null(Play.Find("CoinDrop"));

        Play.Do("ImageTest Btn_Close");
        Assert.False(Play.Active("ImagePanel"));
        // Closing the image panel records imageShow as 1 in PlayerPrefs.
        Assert.Equal(1, PlayerPrefs.GetInt("imageShow"));
    }
}

// Reading the reels and steering the math tables for the stage tests.
static class Reel
{
    public static ulong Credit { get { return GlobalManager.credit; } }

    /// <summary>
    /// Commas are removed before parsing, so "1,234" reads as 1234.
    /// </summary>
    public static ulong Num(string path) { return ulong.Parse(Play.Text(path).Replace(",", "")); }

    public static string Cur(ulong v) { return GlobalManager.gm.makecurrency(v.ToString()); }

    // Runs frames (no real-time pacing) until cond holds, at most the given game seconds.
    public static void Till(System.Func<bool> cond, float seconds = 60)
    {
        // Each game second is 60 frames, so the default 60 seconds allows 3,600 frames; the final
        // assert fails the test if cond never held.
        for (int f = 0; f < seconds * 60 && !cond(); f++) Play.Wait(1 / 60f);
        Assert.True(cond(), "not reached in " + seconds + " s");
    }

    public static void Rest() { Till(() => Play.Slot.state != SlotState.spinning, 10); }

    public static void Spin() { Play.Do("Slot Btn_Spin"); Rest(); }

    // Keeps only the given ids of a math table, renumbered 1.. in that order (the spin picks 1..Count).
    public static void Keep(List<int> ids, List<int[]> data, params int[] keep)
    {
        // For the i-th kept id, its rows are copied with column 0 set to i + 1; for example,
        // Keep(…, 5) turns id 5's rows into id 1's rows.
        var rows = keep.SelectMany((id, i) => data.Where(r => r[0] == id)
            .Select(r => r.Select((v, k) => k == 0 ? i + 1 : v).ToArray())).ToList();
        // Both lists are changed in place, so GlobalManager's tables stay narrowed for the rest of
        // the test.
        ids.Clear();
        ids.AddRange(keep.Select((id, i) => i + 1));
        data.Clear();
        data.AddRange(rows);
    }

    public static int[,] Window()
    {
        var w = new int[3, 5];
        // Cell i is row i % 3 of reel i / 3, so cells run down each reel, and the symbol id is the
        // sprite name after its first three characters.
        for (int i = 0; i < 15; i++) w[i % 3, i / 3] = int.Parse(Play.Image("Slot/Cell" + i).sprite.name.Substring(3));
        return w;
    }

    // The one id of the table whose three rows the window shows.
    public static int IdOf(List<int[]> data, int[,] w)
    {
        var ids = data.Select(r => r[0]).Distinct().Where(id =>
        {
            var rows = data.Where(r => r[0] == id).ToList();
            // An id's three rows, in table order, are the window's rows; element k + 1 of a row is
            // reel k, since element 0 holds the id.
            return Enumerable.Range(0, 15).All(i => rows[i % 3][i / 3 + 1] == w[i % 3, i / 3]);
        }).ToList();
        // No match, or more than one, fails the test.
        Assert.Single(ids);
        return ids[0];
    }

    // What the slot's paylines and pays give for a window: runs of 3-5 from reel 1.
    public static ulong LineWin(int[,] w, int lineBet)
    {
        Slot s = Play.Slot;
        ulong total = 0;
        for (int l = 0; l < s.refs.credits.linesPlayed; l++)
        {
            int[] p = s.paylines[l];
            // p[n] is the row the line uses on reel n, and the run counts matching symbols from
            // the first reel.
            int first = w[p[0], 0], n = 1;
            if (first == s.bonusSymbol) continue;
            while (n < 5 && w[p[n], n] == first) n++;
            // A run of n pays symbolPays[symbol][n - 3] times the line bet; for example, four in a
            // row uses index 1.
            if (n >= 3) total += (ulong)(s.symbolPays[first][n - 3] * lineBet);
        }
        return total;
    }

    public static int Bets(string val)
    {
        // Counts the server's slot bet log entries that carry the given bet value.
        return Play.Server.LogEntries().Count(e => e.stage == "Slot" && e.type == "coin" && e.val == val);
    }

    public static int CountSpins(float seconds)
    {
        int n = 0;
        for (int f = 0; f < seconds * 60; f++)
        {
            bool was = Play.Slot.state == SlotState.spinning;
            Commands.Step();
            // Only a change from not spinning to spinning counts, so one spin lasting many frames
            // counts once.
            if (!was && Play.Slot.state == SlotState.spinning) n++;
        }
        return n;
    }
}
