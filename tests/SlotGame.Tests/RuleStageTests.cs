/*
 * Starts each case from Play.Stage, a new guest already in the slot, then changes stage fields or
 * the global credit directly and presses handlers by typed command. Bet tests read the total bet
 * text after each press. Mode tests compare ticket counts and effect objects. The bonus box and
 * math tests put small tables into the lists the game reads, then compare what the game shows or
 * returns with values worked out here.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the stage jobs rest on: bet steps, ticket and mode guards, bonus box weights, math rows.
public class RuleStageTests
{
    static string Bet(string handler)
    {
        Play.Do("Managers " + handler);
        return Play.Text("Bottom/TotalBetTxt");
    }

    [Fact]
    public void PlusAndMinusSkipBlockedStepsStepBackOverCreditAndStopAtTheEnds()
    {
        Play.Stage();
        var c = Play.Slot.refs.credits;
        Play.Slot.betsPerLine[1].canBet = false;
        // Step 1 is blocked: minus reaches 20, and the next plus goes straight to step 2, which is
        // 100.
        Assert.Equal("20", Bet("Btn_MinusBet"));
        Assert.Equal("100", Bet("Btn_PlusBet"));
        // With 900 credit, plus climbs to 200 and then 400 and stops there, since the next step's
        // total is more than 900; minus then walks back down, skipping step 1.
        GlobalManager.credit = 900;
        Assert.Equal("200", Bet("Btn_PlusBet"));
        Assert.Equal("400", Bet("Btn_PlusBet"));
        Assert.Equal("400", Bet("Btn_PlusBet"));
        Assert.Equal("200", Bet("Btn_MinusBet"));
        Assert.Equal("100", Bet("Btn_MinusBet"));
        Assert.Equal("20", Bet("Btn_MinusBet"));

        GlobalManager.credit = 1000000;
        // maxBetPerLine 3 stops plus at step 3 (200) even with ample credit; at index 9, the top
        // step, plus leaves the index where it is.
        c.maxBetPerLine = 3;
        Bet("Btn_PlusBet");
        Assert.Equal("200", Bet("Btn_PlusBet"));
        Assert.Equal("200", Bet("Btn_PlusBet"));
        c.maxBetPerLine = 9;
        c.betsPerLineIdx = 9;
        Bet("Btn_PlusBet");
        Assert.Equal(9, c.betsPerLineIdx);

        // Past a blocked step over credit, or blocked up to maxBetPerLine: the bet stays.
        c.betsPerLineIdx = 2;
        Play.Slot.betsPerLine[3].canBet = false;
        // From step 2 (100), the next allowed step is 4 (400), which is more than 300 credit, so
        // the bet stays at 100.
        GlobalManager.credit = 300;
        Assert.Equal("100", Bet("Btn_PlusBet"));
        GlobalManager.credit = 1000000;
        c.maxBetPerLine = 3;
        // With step 3 blocked and max 3, no allowed step lies above step 2; Returns fails the test
        // if the press never comes back.
        Play.Returns("Managers Btn_PlusBet");
        Assert.Equal(2, c.betsPerLineIdx);
    }

    [Fact]
    public void MaxBetTakesTheHighestAllowedStepUpToMaxBetPerLineThatCreditCovers()
    {
        Play.Stage();
        // Example: full credit gives 20,000; 10,000 credit gives 10,000; blocking step 8 drops
        // this to 4,000; max 4 gives 400; at 19 credit not even 20 is covered, so the bet stays at
        // 400.
        Assert.Equal("20,000", Bet("Btn_MaxBet"));
        GlobalManager.credit = 10000;
        Assert.Equal("10,000", Bet("Btn_MaxBet"));
        Play.Slot.betsPerLine[8].canBet = false;
        Assert.Equal("4,000", Bet("Btn_MaxBet"));
        Play.Slot.refs.credits.maxBetPerLine = 4;
        Assert.Equal("400", Bet("Btn_MaxBet"));
        GlobalManager.credit = 19;
        Play.Slot.refs.credits.maxBetPerLine = 9;
        Assert.Equal("400", Bet("Btn_MaxBet"));
    }

    [Fact]
    public void LuckyTimeAndFreeSpinsExcludeEachOtherAndRefuseAtFullCount()
    {
        Play.Stage();
        int lst = GlobalManager.lst, fst = GlobalManager.fst;
        // A count of 200 counts as full: both modes refuse to start and neither ticket count
        // changes.
        Play.Slot.ls.count = 200;
        Play.Do("Managers Btn_LuckyTime");
        Play.Do("Managers Btn_FreeSpins");
        Assert.Equal(lst, GlobalManager.lst);
        Assert.Equal(fst, GlobalManager.fst);
        Play.Slot.ls.count = 0;

        // Free spins start first and use one free spin ticket; lucky time is then refused without
        // taking a lucky ticket.
        Play.Do("Managers Btn_FreeSpins");
        Play.Do("Managers Btn_LuckyTime");
        Assert.Equal(fst - 1, GlobalManager.fst);
        Assert.Equal(lst, GlobalManager.lst);
        Reel.Till(() => !Play.Get<Stage>().freeSpinsUsed && Play.Slot.state != SlotState.spinning);
        // Once free spins are over and the reels have stopped, the order is reversed: lucky time
        // takes its ticket and free spins are refused.
        Play.Do("Managers Btn_LuckyTime");
        Play.Do("Managers Btn_FreeSpins");
        Assert.Equal(lst - 1, GlobalManager.lst);
        Assert.Equal(fst - 1, GlobalManager.fst);
    }

    /// <summary>
    /// Lucky spins must not start during a spin, under auto spin, during free spins or during lucky
    /// time; luckySpinsCount staying at 0 shows no start happened.
    /// </summary>
    [Fact]
    public void LuckySpinsStartIsRefusedWhileBusyOrAnotherModeRuns()
    {
        Play.Stage();
        Reel.Keep(GlobalManager.normalMathIds, GlobalManager.normalMathData, 1, 2);
        Play.Do("Slot Btn_Spin");
        Play.Do("Managers LuckySpinsStart");
        Assert.False(Play.Active("LuckySpinsEffect"));
        Reel.Rest();
        Play.Do("Slot Btn_AutoSpin");
        Play.Do("Managers LuckySpinsStart");
        Assert.False(Play.Slot.bAutoSpin || Play.Active("LuckySpinsEffect"));
        Reel.Rest();
        Play.Do("Managers Btn_FreeSpins");
        Play.Do("Managers LuckySpinsStart");
        Assert.False(Play.Active("LuckySpinsEffect"));
        Reel.Till(() => !Play.Get<Stage>().freeSpinsUsed && Play.Slot.state != SlotState.spinning);
        Play.Do("Managers Btn_LuckyTime");
        Play.Do("Managers LuckySpinsStart");
        Assert.False(Play.Active("LuckySpinsEffect") || Play.Slot.bLuckySpinStart);
        Assert.Equal(0, Play.Slot.ls.luckySpinsCount);
    }

    [Fact]
    public void BonusBoxDrawsByRunningWeightAndZeroWhenWeightsFallShort()
    {
        Play.Stage();
        var math = GlobalManager.bonusMath;
        // Rows are [value, weight]. Box 0 has one row and shows 7. Box 1's first row weighs 0, so
        // 9 is drawn. Box 2's weights sum to 0, which falls short of any draw, so it shows 0.
        int[][][] tables = { new[] { new[] { 7, 100 } }, new[] { new[] { 7, 0 }, new[] { 9, 100 } }, new[] { new[] { 7, 0 } } };
        string[] shown = { "7", "9", "0" };
        for (int i = 0; i < 3; i++)
        {
            math.Clear();
            math.AddRange(tables[i]);
            Play.Do("Managers PickBox " + i);
            Assert.Equal(shown[i], Play.Text("Box" + i + "/Pts"));
        }
        // After the wait, box 3 shows 0 from the last table; the bonus is 7 + 9 + 0 = 16, and the
        // coin is 16 × 2 = 32.
        Play.Get<BonusGame>().multiply = 2;
        Play.Wait(4.6f);
        Assert.Equal("0", Play.Text("Box3/Pts"));
        Assert.Equal("16", Play.Text("BonusResult/Bonus"));
        Assert.Equal("32", Play.Text("BonusResult/Coin"));
    }

    [Fact]
    public void GetMathDataAnswersTheIdsRowsFromTheFirstRead()
    {
        Play.Stage();
        var tables = new Dictionary<Stage.mathType, List<int[]>> {
            { Stage.mathType.NormalMath, GlobalManager.normalMathData },
            { Stage.mathType.FreeSpinMath, GlobalManager.freeSpinMathData },
            { Stage.mathType.LuckySpinsMath, GlobalManager.luckySpinsMathData },
            { Stage.mathType.LuckyTimeMath, GlobalManager.luckyTimeMathData } };
        foreach (var t in tables)
            foreach (int id in new[] { 3, 1 })
            {
                var rows = t.Value.Where(r => r[0] == id).ToList();
                // In every table, ids 3 and 1 each have three rows; column 0 holds the id and
                // columns 1 to 5 the reels.
                Assert.Equal(3, rows.Count);
                // Rows and reels are asked for in reverse order, and id 3 before id 1, so the
                // first question for an id is never its first row and reel.
                for (int row = 2; row >= 0; row--)
                    for (int reel = 5; reel >= 1; reel--)
                        Assert.Equal(rows[row][reel], Play.Get<Stage>().GetMathData(id, row, reel, t.Key));
            }
    }
}
