/*
 * Runs a pick-a-box bonus round. BonusGameEffect resets the eight boxes and the running total and
 * shows an intro effect, and 4 seconds later BonusGameEffectEnd swaps it for the choice panel.
 * PickBox reveals a rolled amount for each pick until totalPickBoxCount is reached. 1.5 seconds
 * later, UnPickBox shows uncounted red amounts on the remaining boxes, and 3 seconds after that
 * ResultShow computes the payout. Btn_Close clears the bonus flag and passes totalCredits to
 * slot.BonusCredits. The steps are chained with Invoke by method name, so renaming any of them
 * breaks the sequence.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BonusGame : MonoBehaviour
{
    public bool bonus_game_test;
    Stage stage;
    UnityAds ads;

    /// <summary>
    /// The loops assume exactly eight boxes, each with a Button and a child named "Pts" that holds
    /// a Text.
    /// </summary>
    public GameObject[] boxies = new GameObject[8];
    public GameObject bonusEffect;
    public GameObject bonusChoice;
    public GameObject bonusResult;
    [HideInInspector]
    public int multiply;

    int pickBoxCount;
    public int totalPickBoxCount = 3;

    ulong totalCredits;
    /// <summary>
    /// The sum of real picks only; reset in BonusGameEffect and read in ResultShow.
    /// </summary>
    uint totalBonus;
    void Start()
    {
        stage = gameObject.GetComponent<Stage>();
        ads = gameObject.GetComponent<UnityAds>();
    }

    void Update()
    {

    }

    public void BonusGameEffect()
    {
        totalBonus = 0;
        for (int i = 0; i < 8; i++)
        {
            boxies[i].GetComponent<Button>().enabled = true;
            boxies[i].GetComponent<Button>().interactable = true;
            // Restores white because UnPickBox turned the unpicked amounts red in the previous
            // round.
            if (boxies[i].transform.FindChild("Pts").gameObject.activeSelf)
            {
                boxies[i].transform.FindChild("Pts").GetComponent<Text>().color = new Color(1, 1, 1, 1);
                boxies[i].transform.FindChild("Pts").gameObject.SetActive(false);
            }
        }
        pickBoxCount = 0;

        if (!bonusEffect.activeSelf)
            bonusEffect.SetActive(true);

        Invoke("BonusGameEffectEnd", 4f);
    }

    public void BonusGameEffectEnd()
    {
        if (bonusEffect.activeSelf)
            bonusEffect.SetActive(false);

        if (!bonusChoice.activeSelf)
            bonusChoice.SetActive(true);
    }

    public void PickBox(int idx)
    {
        // Clicks after the pick limit are ignored.
        if (pickBoxCount >= totalPickBoxCount)
            return;

        // A non-interactable button marks the box as opened; UnPickBox relies on this to find the
        // boxes still closed.
        boxies[idx].GetComponent<Button>().interactable = false;
        GameObject pts = boxies[idx].transform.FindChild("Pts").gameObject;
        pts.GetComponent<Text>().text = createBonusCoin(false).ToString();
        if (!pts.activeSelf)
            pts.SetActive(true);


        pickBoxCount++;
        if (pickBoxCount == totalPickBoxCount)
            Invoke("UnPickBox", 1.5f);
    }

    void UnPickBox()
    {
        stage.slot.snd.PlaySound((int)BaseSlot.SOUND.BONUS_START2);
        GameObject pts = null;
        for (int i = 0; i < 8; i++)
        {
            if (boxies[i].GetComponent<Button>().interactable)
            {
                boxies[i].GetComponent<Button>().interactable = false;
                pts = boxies[i].transform.FindChild("Pts").gameObject;
                pts.GetComponent<Text>().text = createBonusCoin(true).ToString();
                pts.GetComponent<Text>().color = new Color(1, 0, 0, 1);
                if (!pts.activeSelf)
                    pts.SetActive(true);
            }
        }
        Invoke("ResultShow", 3f);
    }

    void ResultShow()
    {
        if (bonusChoice.activeSelf)
            bonusChoice.SetActive(false);

        if (!bonusResult.activeSelf)
            bonusResult.SetActive(true);

        stage.slot.snd.PlaySound((int)BaseSlot.SOUND.COUNTDOWN);

        int bet = stage.slot.refs.credits.betsPerLineValue;
        // For example, a total bonus of 30, a line bet of 5 and a multiplier of 2 give 300
        // credits.
        totalCredits = totalBonus * (ulong)bet * (ulong)multiply;
        bonusResult.transform.FindChild("LineBet").GetComponent<Text>().text = GlobalManager.gm.makecurrency(bet.ToString());
        bonusResult.transform.FindChild("Bonus").GetComponent<Text>().text = GlobalManager.gm.makecurrency(totalBonus.ToString());
        bonusResult.transform.FindChild("Multiplier").GetComponent<Text>().text = GlobalManager.gm.makecurrency(multiply.ToString());
        bonusResult.transform.FindChild("Coin").GetComponent<Text>().text = GlobalManager.gm.makecurrency(totalCredits.ToString());

    }

    uint createBonusCoin(bool fake)
    {
        uint res = 0;

        // The int overload excludes the maximum, so rand is from 1 to 100.
        int rand = Random.Range(1, 101);
        int stack = 0;

        if (fake) //결과창에서 가짜로 오픈하는 박스들.
        {
            // Fake reveals shift the roll up by 10, capped at 100, so they land further along the
            // table.
            rand = rand + 10;
            if (rand >= 100)
                rand = 100;
        }

        // Each bonusMath row holds an amount and a weight, and the weights are accumulated. With
        // weights 50, 30 and 20 and a roll of 60, the first row fails (50) and the second matches
        // (80). If the weights total less than the roll, the result is 0.
        for (int i = 0; i < GlobalManager.bonusMath.Count; i++)
        {
            stack += GlobalManager.bonusMath[i][1];
            if (rand <= stack)
            {
                res = (uint)GlobalManager.bonusMath[i][0];
                if (!fake)
                    totalBonus += res;
                break;
            }
        }
        return res;
    }

    public void Btn_Close()
    {
        if (bonusResult.activeSelf)
            bonusResult.SetActive(false);

        // Cleared before the credits are paid.
        stage.slot.refs.compute.slotWinSpin.bonusgame = false;
        stage.slot.BonusCredits(totalCredits);
        if (stage.slot.bAutoWatchAd)
            ads.Btn_WatchVideo();
    }

}
