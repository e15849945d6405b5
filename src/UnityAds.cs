/*
 * Offers a rewarded video for coins. If the slot is auto-spinning, busy or in free spins, a press
 * only marks slot.bAutoWatchAd and disables the ad button. In the idle case, a finished ad adds a
 * random, VIP-scaled coin amount to GlobalManager.credit and shows a result panel, and a failed ad
 * shows the no-ads panel. Every result re-enables the button.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class UnityAds : MonoBehaviour {
    private Stage stage;
    private LuckySpins ls;

    public GameObject refillPanel;
    public GameObject getCoinPanel;
    public GameObject adBtn;
    public GameObject noAds;

    void Start () {
        // Stage and LuckySpins must be on the same GameObject as this component.
        stage = gameObject.GetComponent<Stage> ();
        ls = gameObject.GetComponent<LuckySpins> ();
    }

    void Update () {
    }

    public void Btn_WatchVideo () {
        // Unlike the next two branches, this one also stops auto spin.
        if (stage.slot.bAutoSpin) {
            stage.slot.Btn_AutoSpinStop ();
            stage.slot.bAutoWatchAd = true;
            adBtn.GetComponent<Button> ().interactable = false;
            adBtn.GetComponent<Animator> ().enabled = false;
        } else if (stage.slot.state != SlotState.idle && stage.slot.state != SlotState.playingwins) {
            stage.slot.bAutoWatchAd = true;
            adBtn.GetComponent<Button> ().interactable = false;
            adBtn.GetComponent<Animator> ().enabled = false;
        } else if (stage.freeSpinsUsed || stage.slot.totalFreeSpinCount > 0) {
            stage.slot.bAutoWatchAd = true;
            adBtn.GetComponent<Button> ().interactable = false;
            adBtn.GetComponent<Animator> ().enabled = false;
        } else if (stage.slot.bBonusGame) {
            return;
        } else {
            // If no ad is ready, nothing happens and the button stays enabled.
            if (Advertisement.IsReady ("rewardedVideo")) {
                var options = new ShowOptions {
                    resultCallback = HandleShowResult
                };
                Advertisement.Show ("rewardedVideo", options);
            }
        }
    }

    private void HandleShowResult (ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                CreateCredits ();
                break;
            case ShowResult.Skipped:
                Debug.Log ("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                ConsumedAllAds ();
                break;
        }
        // Runs for all results, skipped ones included, so the button works again after any
        // attempt.
        stage.slot.bAutoWatchAd = false;
        adBtn.GetComponent<Button> ().interactable = true;
        adBtn.GetComponent<Animator> ().enabled = true;
    }

    void ConsumedAllAds () {
        if (!noAds.activeSelf) {
            noAds.SetActive (true);
        }
    }

    public void Btn_ConsumedAllAdsClose () {
        if (noAds.activeSelf) {
            noAds.SetActive (false);
        }
    }

    public void CreateCredits () {
        if (refillPanel.activeSelf) {
            refillPanel.SetActive (false);
        }

        ulong createCoins = (ulong) GetCoinRange ();

        // The coins are added and saved even when GetCoinsResult decides not to show its panel.
        GlobalManager.credit += createCoins;
        stage.coinsText.text = GlobalManager.gm.makecurrency (GlobalManager.credit.ToString ());
        GetCoinsResult (createCoins);
        GlobalManager.gm.localSave (true);

        // When lucky spins are at 0, watching an ad is handed to LuckySpins as well.
        if (ls.luckySpinsCount == 0) {
            ls.WatchAdToCount ();
        }
    }

    // Calculate Create Coins From WatchVideo Button.
    private int GetCoinRange () {
        int create = 0;
        // Tiers by roll of 1 to 100: 1-5 (5%), 6-15 (10%), 16-40 (25%), 41-70 (30%) and 71-100
        // (30%). Each tier draws a base amount with the maximum excluded, so the first tier gives
        // 10 to 19.
        int randRange = Random.Range (1, 101);
        Debug.Log (randRange);

        if (randRange >= 1 && randRange <= 5) {
            create = Random.Range (10, 20);
            // The base is scaled by 10000 and by the bonus at index vip_lv - 1. For example, a
            // base of 65 with a bonus of 2 gives 1,300,000.
            create = create * 10000 * Shop.vip_bonus[GlobalManager.vip_lv - 1];
        } else if (randRange >= 6 && randRange <= 15) {
            create = Random.Range (20, 40);
            create = create * 10000 * Shop.vip_bonus[GlobalManager.vip_lv - 1];
        } else if (randRange >= 16 && randRange <= 40) {
            create = Random.Range (40, 60);
            create = create * 10000 * Shop.vip_bonus[GlobalManager.vip_lv - 1];
        } else if (randRange >= 41 && randRange <= 70) {
            create = Random.Range (60, 80);
            create = create * 10000 * Shop.vip_bonus[GlobalManager.vip_lv - 1];
        } else if (randRange >= 71 && randRange <= 100) {
            create = Random.Range (80, 101);
            create = create * 10000 * Shop.vip_bonus[GlobalManager.vip_lv - 1];
        }

        return create;
    }

    public void GetCoinsResult (ulong coins) {
        // The panel appears only when the slot is idle or showing wins and no bonus game is
        // running.
        if (stage.slot.state != SlotState.idle && stage.slot.state != SlotState.playingwins) {
            return;
        }

        if (stage.slot.bBonusGame) {
            return;
        }
        
        if (!getCoinPanel.activeSelf) {
            getCoinPanel.SetActive (true);
            Text getCoin = getCoinPanel.transform.FindChild ("CoinsTxt").GetComponent<Text> ();
            getCoin.text = GlobalManager.gm.makecurrency (coins.ToString ());
        }
    }

    public void Btn_GetCoinsClose () {
        if (getCoinPanel.activeSelf) {
            getCoinPanel.SetActive (false);
        }
    }

    // Refill Panel
    public void RefillOpen () {
        if (stage.slot.state != SlotState.idle && stage.slot.state != SlotState.playingwins) {
            return;
        }

        if (stage.slot.bBonusGame) {
            return;
        }

        // Auto spin is stopped through the slot's flags directly, and the spin button is shown
        // again.
        if (stage.slot.bAutoSpin) {
            stage.slot.bAutoSpinStop = true;
            stage.slot.bAutoSpin = false;
            stage.spinBtn.SetActive (true);
        }

        if (!refillPanel.activeSelf) {
            refillPanel.SetActive (true);
        }
    }

    public void Btn_RefillClose () {
        if (refillPanel.activeSelf) {
            refillPanel.SetActive (false);
        }
    }
}
