/*
 * Button handlers that change the per-line bet by stepping through stage.slot.betsPerLine or by
 * jumping to the highest step that credit covers. Each handler writes the chosen index and value
 * into slot.refs.credits and refreshes stage.totalBetText. Every handler first refuses to act
 * unless the slot is ready or showing wins, with no auto spin, no free spin and no pending free
 * spins. In the playingwins state, plus and minus switch to ready and call themselves again, so
 * the ready branch does the work. Plus and minus report the new value through incrementedBet or
 * decrementedBet, while max bet only sets the fields.
 */
using UnityEngine;
using DG.Tweening;

public class Bettings : MonoBehaviour
{
    /// <summary>
    /// Fetched from the same GameObject in Start, so the handlers rely on Start having run before
    /// any button is pressed.
    /// </summary>
    Stage stage;
    void Start()
    {
        stage = gameObject.GetComponent<Stage>();
    }

    void Update()
    {

    }

    public void Btn_PlusBet()
    {
        if (stage.slot.state != SlotState.ready && stage.slot.state != SlotState.playingwins) return;
        if (stage.slot.bAutoSpin || stage.slot.bFreeSpin || stage.freeSpinsUsed) return;
        // The index already points at the last list entry, so there is no higher step to move to.
        if (stage.slot.refs.credits.betsPerLineIdx == stage.slot.betsPerLine.Count - 1) return;
        if (stage.slot.totalFreeSpinCount > 0) return;

        switch (stage.slot.state)
        {
            case SlotState.ready:
                // Kept so that both the skip loop and the credit check can put the bet back where
                // it started.
                int lastIdx = stage.slot.refs.credits.betsPerLineIdx;
                stage.slot.refs.credits.betsPerLineIdx++;
                // maxBetPerLine can cap the index below the list end; for example, with a cap of
                // 5, moving up from index 5 gives 6, which is clamped back to 5.
                if (stage.slot.refs.credits.betsPerLineIdx > stage.slot.refs.credits.maxBetPerLine)
                    stage.slot.refs.credits.betsPerLineIdx = stage.slot.refs.credits.maxBetPerLine;


                // Skips steps whose canBet is false; if every step up to maxBetPerLine is blocked,
                // the bet stays where it was.
                while (!stage.slot.betsPerLine[stage.slot.refs.credits.betsPerLineIdx].canBet)
                {
                    stage.slot.refs.credits.betsPerLineIdx++;
                    if (stage.slot.refs.credits.betsPerLineIdx > stage.slot.refs.credits.maxBetPerLine)
                    {
                        stage.slot.refs.credits.betsPerLineIdx = lastIdx;
                        break;
                    }
                }
                // Cast to ulong so that the product with linesPlayed is computed in 64 bits
                // against the ulong credit.
                ulong betValue = (ulong)stage.slot.betsPerLine[stage.slot.refs.credits.betsPerLineIdx].value;
                // Goes back to the previous bet if bet times lines would exceed credit, e.g. 50 per
                // line over 20 lines is 1000, so with 900 credit the previous step stays.
                if (betValue * (ulong)stage.slot.refs.credits.linesPlayed > GlobalManager.credit)
                    stage.slot.refs.credits.betsPerLineIdx = lastIdx;
                 // Refreshed even when the index was restored, so that the stored value always
                 // matches the index.
                 stage.slot.refs.credits.betsPerLineValue = stage.slot.betsPerLine[stage.slot.refs.credits.betsPerLineIdx].value;

                stage.slot.incrementedBet(stage.slot.refs.credits.betsPerLineValue);
                break;

            case SlotState.playingwins:
                // Once the state is ready, the recursive call passes the guards again and takes
                // the ready branch.
                stage.slot.setState(SlotState.ready);
                Btn_PlusBet();
                break;
        }


        stage.totalBetText.text = GlobalManager.gm.makecurrency(stage.slot.refs.credits.TotalBetValue().ToString());

    }
    public void Btn_MinusBet()
    {
        if (stage.slot.state != SlotState.ready && stage.slot.state != SlotState.playingwins) return;
        if (stage.slot.bAutoSpin || stage.slot.bFreeSpin || stage.freeSpinsUsed) return;
        // Index 0 is the lowest step, so there is nothing below it.
        if (stage.slot.refs.credits.betsPerLineIdx == 0) return;
        if (stage.slot.totalFreeSpinCount > 0) return;

        switch (stage.slot.state)
        {
            case SlotState.ready:
                stage.slot.refs.credits.betsPerLineIdx--;
                if (stage.slot.refs.credits.betsPerLineIdx < 0)
                    stage.slot.refs.credits.betsPerLineIdx = stage.slot.refs.credits.maxBetPerLine;


                // Blocked steps are skipped downward; going below 0 wraps to maxBetPerLine and
                // continues down from there. Lowering the bet has no credit check.
                while (!stage.slot.betsPerLine[stage.slot.refs.credits.betsPerLineIdx].canBet)
                {
                    stage.slot.refs.credits.betsPerLineIdx--;
                    if (stage.slot.refs.credits.betsPerLineIdx < 0)
                        stage.slot.refs.credits.betsPerLineIdx = stage.slot.refs.credits.maxBetPerLine;

                }
                stage.slot.refs.credits.betsPerLineValue = stage.slot.betsPerLine[stage.slot.refs.credits.betsPerLineIdx].value;

                stage.slot.decrementedBet(stage.slot.refs.credits.betsPerLineValue);
                break;

            case SlotState.playingwins:
                stage.slot.setState(SlotState.ready);
                Btn_MinusBet();
                break;
        }

        stage.totalBetText.text = GlobalManager.gm.makecurrency(stage.slot.refs.credits.TotalBetValue().ToString());

    }

    /// <summary>
    /// Picks the highest allowed bet up to maxBetPerLine that credit covers, or returns early if
    /// even the lowest step times lines is above credit.
    /// </summary>
    public void Btn_MaxBet()
    {
        if (stage.slot.state != SlotState.ready && stage.slot.state != SlotState.playingwins) return;
        if ((ulong)(stage.slot.betsPerLine[0].value * stage.slot.refs.credits.linesPlayed) > GlobalManager.credit) return;
        if (stage.slot.bAutoSpin || stage.slot.bFreeSpin || stage.freeSpinsUsed) return;
        if (stage.slot.totalFreeSpinCount > 0) return;

        // Scans from the top down, so the first step that fits is the highest affordable one.
        for (int i = stage.slot.refs.credits.maxBetPerLine; i >= 0; i--)
        {
            aSlot.BetsWrapper bet = stage.slot.betsPerLine[i];

            // A step must be both enabled and affordable; for example, 40 per line over 25 lines
            // is 1000, which needs at least 1000 credit.
            if (bet.canBet && (ulong)bet.value * (ulong)stage.slot.refs.credits.linesPlayed <= GlobalManager.credit)
            {
                stage.slot.refs.credits.betsPerLineIdx = i;
                stage.slot.refs.credits.betsPerLineValue = stage.slot.betsPerLine[i].value;
                break;
            }
        }
        stage.totalBetText.text = GlobalManager.gm.makecurrency(stage.slot.refs.credits.TotalBetValue().ToString());
    }




}
