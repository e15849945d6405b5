/*
 * Runs the slot screen. Awake connects the shop and global managers to this scene, and the rest
 * shows credit and ticket counts, spends lucky-time and free-spin tickets, takes bets from and
 * adds wins to GlobalManager.credit, and serves reel data by math type. Lucky time is counted down
 * here by a coroutine, one second per tick, but only while the slot reports it has started. Free
 * spins are handed to slot.FreeSpinsStart, and the slot reports progress back through the
 * FreeSpinsChangeButtonCount methods. Each ticket use is also posted to the server. Reel rows for
 * one id and type are cached and rebuilt whenever either of them changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class Stage : MonoBehaviour {
    public Slot slot;

    /// <summary>
    /// While either flag is set, the other feature cannot start; freeSpinsUsed also blocks the
    /// shop.
    /// </summary>
    [HideInInspector] public bool luckyTimeUsed = false;
    [HideInInspector] public bool freeSpinsUsed = false;

    // IN BETTING PHASE WE NEED TO KEEP TRACK OF THE BET SO THAT WE CAN COST OUT OR AWARD BASED ON THE RESULT.
    [HideInInspector] public int freeSpinsBetsIdx = 0;

    [HideInInspector] public ulong credits_before = 0;       // the credits held before the next wins are added.
    [HideInInspector] public ulong lastEarningCoins = 0;     // credits of the last round, for the win count-off.

    /// <summary>
    /// Found by name in Start. Their "Count" child shows tickets held, and their "TimeCount" child
    /// shows the running countdown.
    /// </summary>
    private GameObject luckyTime;
    private GameObject freeSpins;

    private Image luckySpinTicketImg;
    private Image freeSpinTicketImg;

    [Header("Slot Texts")]
    public Text coinsText;                                   // Text for the credit count
    public Text gemText;                                     // Text for the gem count
    public Text totalBetText;                                // Text for the total bet
    public Text winText;                                     // Text to keep track of the last win
    public Text freeCountText;                               // Text for the free spin count

    [Header("Slot Buttons")]
    public GameObject spinBtn;
    public GameObject freeBtn;                               // Bonus Game Spin Btn
    public GameObject stopBtn;
    public GameObject autoStopBtn;
    public GameObject spinExtraBtn;
    public Button plusBtn;
    public Button minusBtn;
    public Button maxBtn;

    [Header("Slot Effects")]
    public GameObject bigWin;
    public GameObject megaWin;
    public GameObject freeSpinEffect;
    public GameObject fiveofakind;
    public GameObject coinAni;
    public GameObject coinDrop;
    public GameObject coinWithFlare;
    public GameObject flareParticle;
    public GameObject luckyTimeEffect;
    public GameObject luckySpinsEffect;

    [Header("Slot BackGround")]
    public GameObject winBg;

    [Header("LuckyTime Count")]
    public int luckyTimeCount = 60;

    [Header("FreeSpin Count")]
    public int[] freeSpinsCount = { 5, 10, 15 };

    [Header("Back To Lobby")]
    public GameObject backToLobby;

    /// <summary>
    /// Seconds of lucky time used so far; divided by 60 to fill the ticket image.
    /// </summary>
    private float increaseFillAmount = 0f;
    /// <summary>
    /// Makes Btn_BackToLobby_Yes act in two passes: the first call arms this flag and schedules
    /// itself, and the second call loads the scene.
    /// </summary>
    private bool delayTime = false;
    /// <summary>
    /// Ensures the lucky-time background clip is started at most once per run.
    /// </summary>
    private bool luckyTimeSoundBg = false;

    [HideInInspector] public bool useFreeSpinMath = false;
    [HideInInspector] public bool useLuckySpinsMath = false;
    [HideInInspector] public bool useLuckyTimeMath = false;

    // MathType
    [HideInInspector] public bool useNormalMath = true;
    /// <summary>
    /// The enum name from ToString is what _type stores to identify the cached data.
    /// </summary>
    [HideInInspector]
    public enum mathType
    {
        NormalMath = 0,
        FreeSpinMath = 1,
        LuckySpinsMath = 2,
        LuckyTimeMath = 3
    }

    // Math Data
    private int _id = 0;
    /// <summary>
    /// Type name of the rows now cached in _data; empty until the first load.
    /// </summary>
    string _type = string.Empty;
    /// <summary>
    /// Every row starts with its math id in column 0. GetMathData reads them as _data[idx][reel].
    /// </summary>
    List<int[]> _data = new List<int[]>();

    void Awake () {
        // The loading overlay under ShopManager is hidden if it is still showing when this scene
        // starts.
        GameObject ShopLoading = GameObject.Find ("ShopManager").transform.FindChild ("Loading").gameObject;

        if (ShopLoading.activeSelf) {
            ShopLoading.SetActive (false);
        }

        // Points both manager canvases at this scene's main camera and registers this object with
        // the static Shop and GlobalManager instances.
        GameObject.Find ("ShopManager").GetComponent<Canvas> ().worldCamera = Camera.main;
        GameObject.Find ("GlobalManager").GetComponent<Canvas> ().worldCamera = Camera.main;

        Shop.shop.stage = gameObject;
        GlobalManager.gm.stage = gameObject;
    }

    void Start () {
        luckyTime = GameObject.Find ("LuckyTimeBtn");
        luckySpinTicketImg = luckyTime.GetComponent<Image> ();

        freeSpins = GameObject.Find ("FreeSpinsBtn");
        freeSpinTicketImg = freeSpins.GetComponent<Image> ();

        // Ticket counts of 100 or more are shown as "99+".
        if (GlobalManager.fst >= 100) {
            freeSpins.transform.FindChild ("Count").GetComponent<Text> ().text = "99+";
        } else {
            freeSpins.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.fst.ToString ();
        }

        if (GlobalManager.lst >= 100) {
            luckyTime.transform.FindChild ("Count").GetComponent<Text> ().text = "99+";
        } else {
            luckyTime.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.lst.ToString ();
        }
    }

    void Update () {
    }

    /// <summary>
    /// Setting timeScale to 0 also halts scaled-time waits, so the lucky-time countdown freezes
    /// while this dialog is open.
    /// </summary>
    public void Btn_BackToLobby () {
        if (!backToLobby.activeSelf) {
            backToLobby.SetActive (true);
        }
        GetComponent<Sound> ().sourceMain.Pause ();
        Time.timeScale = 0;
    }

    public void Btn_BackToLobby_Yes () {
        if (!delayTime) {
            delayTime = true;
            // Time must run again before Invoke, because Invoke uses scaled time and would never
            // fire while timeScale is 0.
            Time.timeScale = 1;
            GetComponent<Sound> ().sourceMain.mute = true;
            GetComponent<Sound> ().sourceStop.mute = true;
            // The sources are muted first and the scene loads 0.2 s later, when this method runs
            // again with delayTime set.
            Invoke ("Btn_BackToLobby_Yes", 0.2f);
        } else {
            SceneManager.LoadScene (1);
        }

    }

    /// <summary>
    /// Undoes Btn_BackToLobby: restores time and main audio, then hides the dialog.
    /// </summary>
    public void Btn_BackToLobby_No () {
        Time.timeScale = 1;
        GetComponent<Sound> ().sourceMain.UnPause ();
        if (backToLobby.activeSelf) {
            backToLobby.SetActive (false);
        }
    }

    public void Btn_Shop (string section) {
        GlobalManager.gm.localLoad (false);
        GlobalManager.gm.localSave (true);

        // During auto spin, a press only stops auto spin; a second press is needed to open the
        // shop. Otherwise the shop opens only when the slot is idle or showing wins, and no free
        // spins are active or left.
        if (slot.bAutoSpin) {
            slot.Btn_AutoSpinStop ();
        } else if (slot.state == SlotState.idle || slot.state == SlotState.playingwins) {
            if (!freeSpinsUsed && slot.totalFreeSpinCount <= 0) {
                Shop.shop.Btn_GetShopList (section);
            }
        }
    }

    public void Btn_LuckyTime () {
        if (slot.bAutoSpin) {
            slot.Btn_AutoSpinStop ();
        } else if (slot.state == SlotState.idle || slot.state == SlotState.playingwins) {
            // Lucky time needs both features to be inactive and slot.ls.count to be below 200.
            // With no ticket, the press opens the shop's ticket section instead.
            if (!luckyTimeUsed && !freeSpinsUsed && slot.ls.count < 200) {
                if (GlobalManager.lst < 1) {
                    Btn_Shop ("ticket");
                } else {
                    if (!luckyTimeEffect.activeSelf) {
                        slot.snd.PlaySound (21);
                        luckyTimeEffect.SetActive (true);
                        luckyTimeEffect.transform.FindChild ("Text").GetComponent<Text> ().text = luckyTimeCount.ToString () + "'";
                    }
                    // The label is updated only below 100. For example, going from 150 to 149
                    // leaves "99+" showing.
                    GlobalManager.lst--;
                    GlobalManager.gm.localSave (false);
                    if (GlobalManager.lst < 100) {
                        luckyTime.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.lst.ToString ();
                    }
                    useLuckyTimeMath = true;
                    luckyTimeUsed = true;
                    // The ticket image starts empty and fills to 1 over 60 counted seconds.
                    luckySpinTicketImg.fillAmount = 0f;
                    SetUserTicketUse ("lst");
                    luckyTime.transform.FindChild ("TimeCount").GetComponent<Text> ().text = luckyTimeCount.ToString ();
                    // Started by name so it can be matched by name; the run ends inside the
                    // coroutine.
                    StartCoroutine ("LuckyTimeCoroutine");
                    GlobalManager.gm.LogSlots (slot.name, "lst", 1);
                }
            }
        }
    }

    IEnumerator LuckyTimeCoroutine () {
        // Each one-second tick counts down only while the slot has started lucky time; otherwise
        // it just waits. With 60 seconds, the fill rises by 1/60 each counted tick until it
        // reaches 1.
        while (luckyTimeCount > 0) {
            if (slot.isLuckyTimeStarted) {
                luckyTimeCount--;
                luckyTime.transform.FindChild ("TimeCount").GetComponent<Text> ().text = luckyTimeCount.ToString ();
                increaseFillAmount++;

                // Lucky time ticket image fill amount
                 luckySpinTicketImg.fillAmount = increaseFillAmount / 60f;

                // Background clip 20 is started only if nothing is playing on that source yet.
                if (!slot.snd.sourceBG.isPlaying && !luckyTimeSoundBg) {
                    slot.snd.sourceBG.clip = slot.snd.audioClips [20];
                    slot.snd.sourceBG.Play ();
                    luckyTimeSoundBg = true;
                }
            }

            yield return new WaitForSeconds (1);
        }
        // Resets every lucky-time field to its starting value, so another ticket can be used
        // afterwards.
        if (luckyTimeEffect.activeSelf) {
            luckyTimeEffect.SetActive (false);
        }
        useLuckyTimeMath = false;
        luckyTimeCount = 60;
        increaseFillAmount = 0f;
        luckyTimeUsed = false;
        slot.isLuckyTimeStarted = false;
        luckyTimeSoundBg = false;
        luckyTime.transform.FindChild ("TimeCount").GetComponent<Text> ().text = string.Empty;
    }

    public void Btn_FreeSpins () {
        if (slot.bAutoSpin) {
            slot.Btn_AutoSpinStop ();
        } else if (slot.state == SlotState.idle || slot.state == SlotState.playingwins) {
            // Uses the same gates as lucky time.
            if (!freeSpinsUsed && !luckyTimeUsed && slot.ls.count < 200) {
                if (GlobalManager.fst < 1) {
                    Btn_Shop ("ticket");
                } else {
                    // The bet index is recorded when free spins start, so the bet used at that
                    // moment can be looked up later.
                    freeSpinsBetsIdx = slot.refs.credits.betsPerLineIdx;
                    GlobalManager.fst--;
                    GlobalManager.gm.localSave (false);
                    if (GlobalManager.fst < 100) {
                        freeSpins.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.fst.ToString ();
                    }
                    // The countdown label starts at "10" until the slot reports progress through
                    // FreeSpinsChangeButtonCountStart.
                    freeSpins.transform.FindChild ("TimeCount").GetComponent<Text> ().text = "10";
                    slot.FreeSpinsStart ();
                    freeSpinsUsed = true;
                    freeSpinTicketImg.fillAmount = 0;
                    SetUserTicketUse ("fst");
                    GlobalManager.gm.LogSlots (slot.name, "fst", 1);
                }
            }
        }
    }

    /// <summary>
    /// Reports a ticket use ("lst" or "fst") to the API server. The local count has already been
    /// lowered, and the reply is only logged.
    /// </summary>
    void SetUserTicketUse (string type) {
        WWWForm form = new WWWForm ();
        form.AddField ("act", "setUserTicketUse");
        form.AddField ("userNo", GlobalManager.userNo);
        form.AddField ("userTicketUseType", type);
        WWW www = new WWW (GlobalManager.api_svr, form.data);
        StartCoroutine (SetUserTicketUseRequest (www));
    }

    IEnumerator SetUserTicketUseRequest (WWW www) {
        yield return www;
        if (www.error == null) {
            // The reply is expected to be a JSON object with a "res" key.
            var json = (IDictionary) MiniJSON.Json.Deserialize (www.text);
            var res = json ["res"].ToString ();
            if (res == "success") {
                Debug.Log ("DB Saved.");
            }
        } else {
            Debug.Log ("WWW Error: " + www.error);
        }
    }

    public void FreeSpinsChangeButtonCountStart (float c, float m) {
        freeSpins.transform.FindChild ("TimeCount").GetComponent<Text> ().text = c.ToString ();
        // The fill shows the used share of the spins. For example, c = 3 left of m = 10 gives 1 -
        // 0.3 = 0.7.
        freeSpinTicketImg.fillAmount = (1 - c / m);
    }

    /// <summary>
    /// Called when free spins end. It unblocks the features and shows the ticket image full again.
    /// </summary>
    public void FreeSpinsChangeButtonCountEnd () {
        freeSpinsUsed = false;
        freeSpinTicketImg.fillAmount = 1;
        freeSpins.transform.FindChild ("TimeCount").GetComponent<Text> ().text = string.Empty;
    }

    public void ReloadCredits () {
        coinsText.text = GlobalManager.gm.makecurrency (GlobalManager.credit.ToString ());
        gemText.text = GlobalManager.gm.makecurrency (GlobalManager.gem.ToString ());

        if (GlobalManager.fst >= 100) {
            freeSpins.transform.FindChild ("Count").GetComponent<Text> ().text = "99+";
        } else {
            freeSpins.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.fst.ToString ();
        }

        if (GlobalManager.lst >= 100) {
            luckyTime.transform.FindChild ("Count").GetComponent<Text> ().text = "99+";
        } else {
            luckyTime.transform.FindChild ("Count").GetComponent<Text> ().text = GlobalManager.lst.ToString ();
        }
    }

    // -------------------Credits Changing once BetIdx is known.------------------------

    // INFORM BET PHASE THROW IN FINAL EARNINGS. .WALLET BALANCE ADJUST IS DEFERRED UNTIL A LATER TIME..
    // ADD ANY PENDING EARNINGS TO THE CURRENT CREDITS, RESET AND GO.
    public void awardWin (ulong earningCoins) {
        // credits_before keeps the balance before the win so the count-off can start from it. For
        // example, 1000 credits and a win of 250 give credits_before 1000 and credit 1250.
        credits_before = GlobalManager.credit;
        lastEarningCoins = earningCoins;
        GlobalManager.credit += lastEarningCoins;
        slot.beginCreditWinCountOff (lastEarningCoins);
        GlobalManager.gm.localSave (true);
    }

    // WHEN BET IS KNOWN AND IT IS WITHIN THE PLAYER'S AVAILABLE CREDIT WE CAN BEGIN A GAME ROUND
    // COST IT OUT AND UPDATE THE DISPLAY.
    public bool placeBet () {
        ulong totalBetValue = slot.refs.credits.TotalBetValue ();

        // A short balance makes no change and returns false. For example, credit 500 against a bet
        // of 600 returns false. This check also keeps the unsigned subtraction below from going
        // below zero.
        if (GlobalManager.credit < totalBetValue) {
            return false;
        }

        GlobalManager.gm.LogSlots (slot.name, "coin", totalBetValue);

        GlobalManager.credit -= totalBetValue;
        coinsText.text = GlobalManager.gm.makecurrency (GlobalManager.credit.ToString ());
        GlobalManager.gm.localSave (true);
        return true;
    }

    // ---------------Math Data Reel From GlobalManager--------------------

    // Returns a random math id
    public int GetRandMathId (mathType type) {
        switch (type) {
            case mathType.NormalMath:
                // The integer Range excludes its maximum, so the result runs from 1 to Count. It
                // matches rows in the data only if the ids there are numbered 1 to Count.
                return Random.Range (1, GlobalManager.normalMathIds.Count + 1);
            case mathType.FreeSpinMath:
                return Random.Range (1, GlobalManager.freeSpinMathIds.Count + 1);
            case mathType.LuckySpinsMath:
                return Random.Range (1, GlobalManager.luckySpinsMathIds.Count + 1);
            case mathType.LuckyTimeMath:
                return Random.Range (1, GlobalManager.luckyTimeMathIds.Count + 1);
            default:
                break;
        }
        return 0;
    }

    // Returns a value of the math data kept in GlobalManager.
    public int GetMathData (int mId, int idx, int reel, mathType type) {
        switch (type) {
            case mathType.NormalMath:
                // The cache is rebuilt only when the id or the type differs from the last call, so
                // repeated reads for the same id and type reuse _data.
                if (_id != mId || _type != mathType.NormalMath.ToString ()) {
                    MathDataCreate (mId, mathType.NormalMath);
                    Debug.Log ("NormalMath / MathId: " + mId + " Created.");
                    _id = mId;
                    _type = mathType.NormalMath.ToString ();
                }
                // idx counts rows among those with this id, in source order.
                return _data [idx] [reel];
            case mathType.FreeSpinMath:
                if (_id != mId || _type != mathType.FreeSpinMath.ToString ()) {
                    MathDataCreate (mId, mathType.FreeSpinMath);
                    Debug.Log ("FreeSpinMath / MathId: " + mId + " Created.");
                    _id = mId;
                    _type = mathType.FreeSpinMath.ToString ();
                }
                return _data [idx] [reel];
            case mathType.LuckySpinsMath:
                if (_id != mId || _type != mathType.LuckySpinsMath.ToString ()) {
                    MathDataCreate (mId, mathType.LuckySpinsMath);
                    Debug.Log ("LuckySpinsMath / MathId: " + mId + " Created.");
                    _id = mId;
                    _type = mathType.LuckySpinsMath.ToString ();
                }
                return _data [idx] [reel];
            case mathType.LuckyTimeMath:
                if (_id != mId || _type != mathType.LuckyTimeMath.ToString ()) {
                    MathDataCreate (mId, mathType.LuckyTimeMath);
                    Debug.Log ("LuckyTimeMath / MathId: " + mId + " Created.");
                    _id = mId;
                    _type = mathType.LuckyTimeMath.ToString ();
                }
                return _data [idx] [reel];
            default:
                break;
        }

        return 0;
    }

    void MathDataCreate (int mId, mathType type) {
        // Rebuilt by a linear scan that keeps every source row whose column 0 equals mId. The same
        // row arrays are stored, in their original order.
        _data.Clear ();
        switch (type) {
            case mathType.NormalMath:
                for (int i = 0; i < GlobalManager.normalMathData.Count; i++) {
                    if (GlobalManager.normalMathData [i] [0] == mId) {
                        _data.Add (GlobalManager.normalMathData [i]);
                    }
                }
                break;
            case mathType.FreeSpinMath:
                for (int i = 0; i < GlobalManager.freeSpinMathData.Count; i++) {
                    if (GlobalManager.freeSpinMathData [i] [0] == mId) {
                        _data.Add (GlobalManager.freeSpinMathData [i]);
                    }
                }
                break;
            case mathType.LuckySpinsMath:
                for (int i = 0; i < GlobalManager.luckySpinsMathData.Count; i++) {
                    if (GlobalManager.luckySpinsMathData [i] [0] == mId) {
                        _data.Add (GlobalManager.luckySpinsMathData [i]);
                    }
                }
                break;
            case mathType.LuckyTimeMath:
                for (int i = 0; i < GlobalManager.luckyTimeMathData.Count; i++) {
                    if (GlobalManager.luckyTimeMathData [i] [0] == mId) {
                        _data.Add (GlobalManager.luckyTimeMathData [i]);
                    }
                }
                break;
            default:
                break;
        }
    }
}
