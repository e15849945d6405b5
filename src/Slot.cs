/*
 * Runs one 3x5 slot machine: the spin button, an auto spin run or a free spin run all go through
 * Spin, which checks the state, picks a math table from the mode flags, takes the bet or counts
 * down a lucky spin, sets the state to spinning and starts SpinCoroutine. SpinCoroutine fills the
 * window from Stage's math data, shows the reels one by one, pays the line wins through Stage,
 * counts bonus symbols to start the bonus game and closes lucky spins once they run out. The parts
 * share the state field and the flags bAutoSpin, bFreeSpin, bBonusGame, bLuckySpinStart and
 * bAutoWatchAd, and the coroutines poll these every frame rather than being called back. A winning
 * spin leaves the state at spinning until beginCreditWinCountOff or an outside setState moves it
 * to a resting value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// idle and ready name the same resting state.
public enum SlotState {
    idle,
    ready = idle,
    /// <summary>
    /// Because ready takes idle's value 0, spinning continues from it as 1 and playingwins becomes
    /// 2.
    /// </summary>
    spinning,
    playingwins
}

public enum SetsType {
    normal
}

public class BaseSlot : MonoBehaviour {
    // Indices into Sound.audioClips (24 clips). 1, 2, 20 and 21 are played by number elsewhere:
    // the wheel, the time bonus reward, the lucky time music and the lucky time start.
    public enum SOUND {
        SPIN = 0,
        REEL_STOP = 3,
        WIN = 4,
        BONUS_START = 5,
        BONUS_START2 = 6,
        COUNTDOWN = 7,
        LUCKY_START = 8,
        FREESPIN_START = 9
    }
}

public class aSlot : BaseSlot {
    [System.Serializable]
    public class BetsWrapper {
        public int value;
        public bool canBet;
    }

    [System.Serializable]
    public class Credits {
        public int betsPerLineIdx = 0;
        public int maxBetPerLine = -1;                       // -1: the last bet step
        public int betsPerLineValue = 0;
        public int linesPlayed = 20;

        /// <summary>
        /// Both factors are widened to ulong before the multiplication, so the product is taken in
        /// 64 bits: a line bet of 1000 on the default 20 lines gives 20000.
        /// </summary>
        public ulong TotalBetValue () {
            return (ulong) betsPerLineValue * (ulong) linesPlayed;
        }
    }

    public class SlotWinSpin {
        public bool bonusgame = false;
        public ulong totalWon = 0;
    }

    public class Compute {
        public SlotWinSpin slotWinSpin = new SlotWinSpin ();
    }

    public class Refs {
        public Credits credits = new Credits ();
        public Compute compute = new Compute ();
    }
}

/// <summary>
/// The reels: one 3x5 window of the running mode's math table a spin, paid on the paylines.
/// Runs the auto spin, the ticket's free spins, the lucky spins and the bonus game start.
/// </summary>
public class Slot : aSlot {
    public Refs refs = new Refs ();

    [HideInInspector] public SlotState state = SlotState.idle;

    [HideInInspector] public bool bAutoSpin = false;
    [HideInInspector] public bool bAutoSpinStop = false;
    [HideInInspector] public bool bFreeSpin = false;
    [HideInInspector] public bool bBonusGame = false;
    [HideInInspector] public bool bAutoWatchAd = false;
    [HideInInspector] public bool bLuckySpinStart = false;
    [HideInInspector] public bool isLuckyTimeStarted = false;
    [HideInInspector] public int totalFreeSpinCount = 0;

    [HideInInspector] public LuckySpins ls;
    [HideInInspector] public Sound snd;

    [Header ("Reels")]
    public BezierCurveCreate coinFlight;
    public Image[] reelCells = new Image[15];                // reel * 3 + row, row 0 on top
    public Sprite[] symbolSprites;

    [Header ("Bets")]
    public List<BetsWrapper> betsPerLine = new List<BetsWrapper> {
        new BetsWrapper { value = 1, canBet = true }, new BetsWrapper { value = 2, canBet = true },
        new BetsWrapper { value = 5, canBet = true }, new BetsWrapper { value = 10, canBet = true },
        new BetsWrapper { value = 20, canBet = true }, new BetsWrapper { value = 50, canBet = true },
        new BetsWrapper { value = 100, canBet = true }, new BetsWrapper { value = 200, canBet = true },
        new BetsWrapper { value = 500, canBet = true }, new BetsWrapper { value = 1000, canBet = true }
    };

    [Header ("Paylines")]
    // Row of each reel, 0 top to 2 bottom.
    public int[][] paylines = {
        new int[] { 1, 1, 1, 1, 1 }, new int[] { 0, 0, 0, 0, 0 }, new int[] { 2, 2, 2, 2, 2 },
        new int[] { 0, 1, 2, 1, 0 }, new int[] { 2, 1, 0, 1, 2 }, new int[] { 0, 0, 1, 2, 2 },
        new int[] { 2, 2, 1, 0, 0 }, new int[] { 1, 0, 0, 0, 1 }, new int[] { 1, 2, 2, 2, 1 },
        new int[] { 0, 1, 1, 1, 0 }, new int[] { 2, 1, 1, 1, 2 }, new int[] { 1, 0, 1, 2, 1 },
        new int[] { 1, 2, 1, 0, 1 }, new int[] { 0, 1, 0, 1, 0 }, new int[] { 2, 1, 2, 1, 2 },
        new int[] { 1, 1, 0, 1, 1 }, new int[] { 1, 1, 2, 1, 1 }, new int[] { 0, 0, 2, 0, 0 },
        new int[] { 2, 2, 0, 2, 2 }, new int[] { 0, 2, 0, 2, 0 }
    };

    [Header ("Pays")]
    // Per symbol: 3, 4 and 5 of a kind from reel 1, times the line bet.
    public int[][] symbolPays = {
        new int[] { 5, 15, 50 }, new int[] { 5, 15, 50 }, new int[] { 10, 25, 75 },
        new int[] { 10, 25, 75 }, new int[] { 15, 40, 100 }, new int[] { 20, 50, 150 },
        new int[] { 25, 75, 250 }, new int[] { 50, 150, 500 }, new int[] { 100, 300, 1000 },
        new int[] { 0, 0, 0 }
    };
    public int bonusSymbol = 9;                              // pays no line; 3 or more start the bonus game
    public int bonusSymbolCount = 3;

    [Header ("Timing")]
    public float spinTime = 1f;
    public float autoSpinDelay = 0.5f;
    public float freeSpinDelay = 0.5f;
    public int freeSpinsTotal = 10;

    private Stage stage;
    private UnityAds ads;
    private BonusGame bonusGame;

    /// <summary>
    /// Symbol ids as window[row, reel], written by SpinCoroutine and read by ShowReel, LineWins and
    /// the bonus count; each id indexes both symbolSprites and symbolPays.
    /// </summary>
    private int[,] window = new int[3, 5];
    /// <summary>
    /// Generation counter for auto spin runs: each coroutine keeps the value it started with and
    /// exits as soon as this field moves on.
    /// </summary>
    private int autoSpinRun = 0;

    /// <summary>
    /// A GameObject named Managers must exist when Awake runs, or GameObject.Find gives null and
    /// the first GetComponent call throws; Awake runs before Start, which already needs stage.
    /// </summary>
    void Awake () {
        GameObject managers = GameObject.Find ("Managers");
        stage = managers.GetComponent<Stage> ();
        ls = managers.GetComponent<LuckySpins> ();
        snd = managers.GetComponent<Sound> ();
        ads = managers.GetComponent<UnityAds> ();
        bonusGame = managers.GetComponent<BonusGame> ();
    }

    void Start () {
        // -1, or any index past the end, becomes the last step: with the 10 default steps it is
        // set to 9.
        if (refs.credits.maxBetPerLine < 0 || refs.credits.maxBetPerLine >= betsPerLine.Count) {
            refs.credits.maxBetPerLine = betsPerLine.Count - 1;
        }
        // betsPerLineIdx must be a valid index into betsPerLine, or the List indexer throws; the
        // default 0 gives a line bet of 1 and a total bet of 20.
        refs.credits.betsPerLineValue = betsPerLine [refs.credits.betsPerLineIdx].value;
        stage.totalBetText.text = GlobalManager.gm.makecurrency (refs.credits.TotalBetValue ().ToString ());
        stage.winText.text = "0";
        stage.coinsText.text = GlobalManager.gm.makecurrency (GlobalManager.credit.ToString ());
        stage.gemText.text = GlobalManager.gm.makecurrency (GlobalManager.gem.ToString ());
    }

    public void setState (SlotState s) {
        state = s;
    }

    /// <summary>
    /// Only spinning counts as busy, so a new spin, and the auto and free spin loops, may start
    /// while the last win is still on show.
    /// </summary>
    bool IsResting () {
        return state == SlotState.idle || state == SlotState.playingwins;
    }

    /// <summary>
    /// The value argument is not read: the label is rebuilt from refs.credits, so the caller must
    /// store the new betsPerLineValue first; decrementedBet works the same way.
    /// </summary>
    public void incrementedBet (int value) {
        stage.totalBetText.text = GlobalManager.gm.makecurrency (refs.credits.TotalBetValue ().ToString ());
    }

    public void decrementedBet (int value) {
        stage.totalBetText.text = GlobalManager.gm.makecurrency (refs.credits.TotalBetValue ().ToString ());
    }

    // ------------------------------ Buttons ------------------------------

    public void Btn_Spin () {
        // The state is not checked here; Spin refuses a busy slot or a running bonus game itself.
        if (bAutoSpin || bFreeSpin || totalFreeSpinCount > 0 || stage.freeSpinsUsed) {
            return;
        }
        // The result is dropped, so a refused spin does nothing more here; on short credit Spin
        // has already opened the refill panel.
        Spin ();
    }

    public void Btn_AutoSpin () {
        if (bAutoSpin || !IsResting () || bBonusGame) {
            return;
        }
        if (bFreeSpin || totalFreeSpinCount > 0 || stage.freeSpinsUsed) {
            return;
        }
        bAutoSpin = true;
        bAutoSpinStop = false;
        if (stage.spinBtn.activeSelf) {
            stage.spinBtn.SetActive (false);
        }
        if (!stage.autoStopBtn.activeSelf) {
            stage.autoStopBtn.SetActive (true);
        }
        // Bumping the counter before the start gives this run a number that no older coroutine
        // holds.
        autoSpinRun++;
        StartCoroutine (AutoSpinCoroutine (autoSpinRun));
    }

    public void Btn_AutoSpinStop () {
        bAutoSpin = false;
        bAutoSpinStop = true;
        // A coroutine that is still waiting out its delay sees the new number and exits, even when
        // Btn_AutoSpin sets bAutoSpin again before that; a spin already under way is left to
        // finish.
        autoSpinRun++;
        if (stage.autoStopBtn.activeSelf) {
            stage.autoStopBtn.SetActive (false);
        }
        if (!stage.spinBtn.activeSelf) {
            stage.spinBtn.SetActive (true);
        }
    }

    /// <summary>
    /// Spins whenever the slot rests and no bonus game runs, after a short look at the last win.
    /// A run ends when Btn_AutoSpinStop starts a new one or a spin is refused.
    /// </summary>
    IEnumerator AutoSpinCoroutine (int run) {
        while (bAutoSpin && run == autoSpinRun) {
            // Waits out win displays, bonus games and free spins by polling each frame in the else
            // branch.
            if (IsResting () && !bBonusGame && !bFreeSpin) {
                if (!Spin ()) {
                    // Spin may already have called Btn_AutoSpinStop on short credit, which moved
                    // the counter, so this check keeps the stop from running twice.
                    if (bAutoSpin && run == autoSpinRun) {
                        Btn_AutoSpinStop ();
                    }
                    yield break;
                }
                // With the defaults a spin shows its reels over spinTime (0.5 before the first
                // reel, then 5 x 0.1), so the next try comes 1.5 seconds after this one began.
                yield return new WaitForSeconds (spinTime + autoSpinDelay);
            } else {
                yield return null;
            }
        }
    }

    // ------------------------------ Free spins ------------------------------

    public void FreeSpinsStart () {
        // While the count is above zero, Btn_Spin and Btn_AutoSpin refuse, and the coroutine below
        // spends the count.
        totalFreeSpinCount = freeSpinsTotal;
        bFreeSpin = true;
        stage.useFreeSpinMath = true;
        snd.PlaySound ((int) SOUND.FREESPIN_START);
        StartCoroutine (FreeSpinsCoroutine ());
    }

    IEnumerator FreeSpinsCoroutine () {
        while (totalFreeSpinCount > 0) {
            yield return new WaitForSeconds (freeSpinDelay);
            while (!IsResting () || bBonusGame) {
                yield return null;
            }
            // The count drops before each spin, so the label shows the spins left: with 10 free
            // spins the first spin shows 9 and the last shows 0.
            totalFreeSpinCount--;
            stage.FreeSpinsChangeButtonCountStart (totalFreeSpinCount, freeSpinsTotal);
            // A refused spin sets the count to zero, which ends the loop.
            if (!Spin ()) {
                totalFreeSpinCount = 0;
            }
        }
        // The last spin and any bonus game it started end first.
        while (!IsResting () || bBonusGame) {
            yield return null;
        }
        stage.FreeSpinsChangeButtonCountEnd ();
        stage.useFreeSpinMath = false;
        // bFreeSpin must be cleared before CheckAutoWatchAd, which returns at once during free
        // spins; a deferred ad can then play unless stage.freeSpinsUsed still holds.
        bFreeSpin = false;
        CheckAutoWatchAd ();
    }

    // ------------------------------ Spin ------------------------------

    Stage.mathType RunningMathType () {
        // Checked in priority order: free spins win over lucky spins, which win over lucky time,
        // so a free spin during lucky time still reads the free spin table.
        if (bFreeSpin) {
            return Stage.mathType.FreeSpinMath;
        }
        if (bLuckySpinStart || stage.useLuckySpinsMath) {
            return Stage.mathType.LuckySpinsMath;
        }
        if (stage.useLuckyTimeMath) {
            return Stage.mathType.LuckyTimeMath;
        }
        return Stage.mathType.NormalMath;
    }

    /// <summary>
    /// Starts one spin of the running mode. Free spins and lucky spins cost nothing; normal and
    /// lucky time spins take the bet first, and short of credit the refill panel opens instead.
    /// </summary>
    bool Spin () {
        if (!IsResting () || bBonusGame) {
            return false;
        }

        Stage.mathType type = RunningMathType ();

        // Only normal and lucky time spins are charged; free spins and lucky spins play for
        // nothing.
        bool paid = type == Stage.mathType.NormalMath || type == Stage.mathType.LuckyTimeMath;
        int lineBet = refs.credits.betsPerLineValue;

        // Free spins pay at the step Stage chose in freeSpinsBetsIdx, not at the player's own line
        // bet.
        if (bFreeSpin) {
            lineBet = betsPerLine [stage.freeSpinsBetsIdx].value;
        } else if (paid) {
            // On short credit the state is left untouched and any auto run is stopped before the
            // refill panel opens.
            if (!stage.placeBet ()) {
                if (bAutoSpin) {
                    Btn_AutoSpinStop ();
                }
                ads.RefillOpen ();
                return false;
            }
        } else {
            // The lucky spin count drops before the spin; SpinCoroutine ends the lucky spins after
            // the spin that leaves it at zero, so 3 spins show 2, 1 and 0.
            ls.luckySpinsCount--;
            ls.SetMathCount (ls.luckySpinsCount);
            stage.luckySpinsEffect.transform.FindChild ("Text").GetComponent<Text> ().text = ls.luckySpinsCount.ToString ();
        }

        if (type == Stage.mathType.LuckyTimeMath) {
            isLuckyTimeStarted = true;
        }

        // The state is set before the coroutine starts, so a second call in the same frame already
        // fails the resting check.
        setState (SlotState.spinning);
        StartCoroutine (SpinCoroutine (type, lineBet, paid));
        return true;
    }

    IEnumerator SpinCoroutine (Stage.mathType type, int lineBet, bool paid) {
        snd.PlaySound ((int) SOUND.SPIN);
        stage.winText.text = "0";
        // The last win is cleared before the new table row is read, so anything reading
        // slotWinSpin.totalWon during the spin sees 0.
        refs.compute.slotWinSpin.totalWon = 0;

        // Row 0..2 of the chosen id; column 0 of a stored row is the id, so reel r is at r + 1.
        int id = stage.GetRandMathId (type);
        // One math id serves all 15 cells, so the window is a single stored entry rather than a
        // mix of independent draws.
        for (int row = 0; row < 3; row++) {
            for (int reel = 0; reel < 5; reel++) {
                window [row, reel] = stage.GetMathData (id, row, reel + 1, type);
            }
        }

        yield return new WaitForSeconds (spinTime * 0.5f);
        for (int reel = 0; reel < 5; reel++) {
            ShowReel (reel);
            // Reel stops play on their own source, so they do not cut off the spin sound playing
            // on the main source.
            snd.PlayStopSound ((int) SOUND.REEL_STOP);
            yield return new WaitForSeconds (spinTime * 0.1f);
        }

        // Wins are counted only after all five reels have been shown.
        ulong won = LineWins (lineBet);
        refs.compute.slotWinSpin.totalWon = won;
        if (won > 0) {
            // awardWin calls back beginCreditWinCountOff, which shows the win.
            stage.awardWin (won);
        } else {
            // With no win the slot rests at once; a win keeps it spinning until the win display
            // sets playingwins.
            setState (SlotState.idle);
        }

        // Bonus symbols count anywhere in the window, off the paylines too: four of them anywhere
        // give a bonus game multiplier of 4.
        int bonusCount = 0;
        for (int row = 0; row < 3; row++) {
            for (int reel = 0; reel < 5; reel++) {
                if (window [row, reel] == bonusSymbol) {
                    bonusCount++;
                }
            }
        }
        // The bonus game can start in the same spin as a line win that has just been paid.
        if (bonusCount >= bonusSymbolCount) {
            StartBonusGame (bonusCount);
        }

        // bLuckySpinStart is required, so lucky spins driven only by stage.useLuckySpinsMath are
        // not closed here.
        if (!bFreeSpin && bLuckySpinStart && ls.luckySpinsCount <= 0) {
            LuckySpinsEnd ();
        }
        if (paid) {
            ls.SpinToCount ();
        }
        // During free spins the ad check waits for FreeSpinsCoroutine, which makes it once the run
        // has ended.
        if (!bFreeSpin) {
            CheckAutoWatchAd ();
        }
    }

    void ShowReel (int reel) {
        for (int row = 0; row < 3; row++) {
            // Reel 2, row 1 uses cell 7.
            Image cell = reelCells [reel * 3 + row];
            int s = window [row, reel];
            // A missing cell, a missing sprite array or an id outside it leaves that cell's old
            // sprite in place.
            if (cell != null && symbolSprites != null && s >= 0 && s < symbolSprites.Length) {
                cell.sprite = symbolSprites [s];
            }
        }
    }

    /// <summary>
    /// Each played line pays the run of its first symbol from reel 1: 3, 4 or 5 alike.
    /// </summary>
    ulong LineWins (int lineBet) {
        ulong total = 0;
        // Clamped to the defined paylines: 25 played lines still check 20, and zero or a negative
        // count pays nothing.
        int lines = Mathf.Min (refs.credits.linesPlayed, paylines.Length);

        for (int l = 0; l < lines; l++) {
            int[] line = paylines [l];
            int first = window [line [0], 0];
            // A line that starts on the bonus symbol is skipped, so its row of zeros in symbolPays
            // is never read.
            if (first == bonusSymbol || first < 0 || first >= symbolPays.Length) {
                continue;
            }

            int count = 1;
            // Only an unbroken run from the left counts: 8, 8, 8, 3, 8 on a line gives a count of
            // 3.
            while (count < 5 && window [line [count], count] == first) {
                count++;
            }
            if (count >= 3) {
                // 3 of symbol 8 at a line bet of 2 pays symbolPays[8][0] x 2 = 100 x 2 = 200.
                total += (ulong) symbolPays [first] [count - 3] * (ulong) lineBet;
            }
        }
        return total;
    }

    public void beginCreditWinCountOff (ulong win) {
        // playingwins counts as resting, so this step is what frees the slot for the next spin
        // after a win.
        setState (SlotState.playingwins);
        stage.winText.text = GlobalManager.gm.makecurrency (win.ToString ());
        snd.PlaySound ((int) SOUND.WIN);

        // The flight calls RollingNumber2 at its 33rd point, which counts the coins up.
        if (coinFlight != null) {
            coinFlight.gameObject.SetActive (true);
            coinFlight.SetPoint ();
        }
    }

    // ------------------------------ Bonus game and lucky spins ------------------------------

    void StartBonusGame (int count) {
        // The multiplier is the bonus symbol count, from bonusSymbolCount up to 15.
        bonusGame.multiply = count;
        bBonusGame = true;
        refs.compute.slotWinSpin.bonusgame = true;
        snd.PlaySound ((int) SOUND.BONUS_START);
        bonusGame.BonusGameEffect ();
    }

    /// <summary>
    /// Called by BonusGame.Btn_Close with its result; BonusGame shows a deferred ad right after.
    /// </summary>
    public void BonusCredits (ulong c) {
        // Clearing this flag releases Spin and the auto and free spin loops, which all wait while
        // a bonus game runs.
        bBonusGame = false;
        refs.compute.slotWinSpin.bonusgame = false;
        // A zero result awards nothing and leaves the win label as it was.
        if (c > 0) {
            stage.awardWin (c);
        }
        // Stopping the auto run keeps it from starting a spin behind the pending ad.
        if (bAutoWatchAd && bAutoSpin) {
            Btn_AutoSpinStop ();
        }
    }

    void LuckySpinsEnd () {
        // Both flags are cleared, so RunningMathType falls back to lucky time or normal math on
        // the next spin.
        bLuckySpinStart = false;
        stage.useLuckySpinsMath = false;
        ls.luckySpinsCount = 0;
        ls.InitMathCount ();
        if (stage.luckySpinsEffect.activeSelf) {
            stage.luckySpinsEffect.SetActive (false);
        }
    }

    // An ad asked for while busy is shown once the round is over.
    void CheckAutoWatchAd () {
        // Any busy state postpones the ad; SpinCoroutine, FreeSpinsCoroutine and BonusGame give it
        // another chance once their round is over.
        if (!bAutoWatchAd || !IsResting () || bBonusGame) {
            return;
        }
        if (bFreeSpin || totalFreeSpinCount > 0 || stage.freeSpinsUsed) {
            return;
        }
        // The auto run is stopped first so its loop does not start a spin while the video plays.
        if (bAutoSpin) {
            Btn_AutoSpinStop ();
        }
        ads.Btn_WatchVideo ();
    }
}
