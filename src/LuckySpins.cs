/*
 * Fills a progress bar toward a lucky-spins trigger. Each ad view adds adViewValue and each spin
 * adds spinValue to both count and the bar, so with the defaults roughly 5 ads or 200 spins fill
 * it. Once count reaches 1, LuckySpinsStart tries to grant ten lucky spins by flagging the slot
 * and the stage. Count is not reset here, so later calls keep retrying the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LuckySpins : MonoBehaviour
{
    Stage stage;
    public GameObject luckySpinPanel;
    [HideInInspector]
    public int luckySpinsCount;
    [HideInInspector]
    public Image progress;
    public float count;
    public float adViewValue = 0.2F;
    public float spinValue = 0.005f;

    // Use this for initialization
    void Start()
    {
        stage = gameObject.GetComponent<Stage>();
        progress = luckySpinPanel.transform.FindChild("ProgressBar").GetComponent<Image>();
        InitMathCount();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitMathCount()
    {
        count = 0;
        progress.fillAmount = 0;
    }

    public void WatchAdToCount()
    {
        // An already full count retries the start, which may have been refused earlier because the
        // slot was busy.
        if (count >= 1f)
        {
            LuckySpinsStart();
        }
        else
        {
            progress.fillAmount = progress.fillAmount + adViewValue;
            count = count + adViewValue;

            if (count >= 1f)
            {
                LuckySpinsStart();
            }
        }
    }
    public void SetMathCount(int nCnt)
    {
        // Maps a spin count onto the bar; for example, 10 gives a full bar and 5 gives half.
        progress.fillAmount = (nCnt / 10f);
    }

    public void SpinToCount()
    {


        if (count >= 1f)
        {
            LuckySpinsStart();
        }
        else
        {
            count = count + spinValue;
            progress.fillAmount = progress.fillAmount + spinValue;

            if (count >= 1f)
            {
                LuckySpinsStart();
            }
        }
    }

    public void LuckySpinsStart()
    {
        // During auto spin, the call only stops the auto spin and grants nothing.
        if (stage.slot.bAutoSpin)
        {
            stage.slot.Btn_AutoSpinStop();
            return;
        }
        if (stage.slot.state != SlotState.ready && stage.slot.state != SlotState.playingwins)
            return;

        // Any lucky or free spin already in progress blocks a new grant.
        if (stage.freeSpinsUsed || stage.luckyTimeUsed || stage.slot.bLuckySpinStart || luckySpinsCount > 0 || stage.slot.totalFreeSpinCount > 0 || stage.useLuckySpinsMath)
            return;

        if (!stage.luckySpinsEffect.activeSelf)
        {
            stage.slot.snd.PlaySound((int)BaseSlot.SOUND.LUCKY_START);
            stage.luckySpinsEffect.SetActive(true);
            stage.luckySpinsEffect.transform.FindChild("Text").GetComponent<Text>().text = "10";

        }

        stage.slot.bLuckySpinStart = true;
        stage.useLuckySpinsMath = true;
        luckySpinsCount = 10;

        SetMathCount(luckySpinsCount);
        progress.fillAmount = 1;
    }
}
