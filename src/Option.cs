/*
 * Runs an options panel on the same object as an optional Stage component and flips the shared
 * GlobalManager.sound_trigger flag. With a Stage present, slot state decides whether the panel
 * opens; without one it opens directly.
 */
using UnityEngine;

public class Option: MonoBehaviour
{
    public GameObject optionPanel;

    public string email;
    public string rate_url;

    private Stage stage;

    void Start()
    {
        // Null when no Stage sits on this object; Btn_OptionOpen then skips every slot check.
        stage = gameObject.GetComponent<Stage>();
    }

    public void Btn_OptionOpen()
    {        
        if(stage != null)
        {
            // A press during auto-spin only stops it and returns, so a second press is needed to
            // open the panel.
            if(stage.slot.bAutoSpin)
            {
                stage.slot.Btn_AutoSpinStop();
                return;
            }

            // The panel opens only between spins (idle or showing wins) and never during a bonus
            // game.
            if(stage.slot.state != SlotState.idle && stage.slot.state != SlotState.playingwins)
            {
                return;
            }

            if(stage.slot.bBonusGame)
            {
                return;
            }

            if(!optionPanel.activeSelf)
            {
                optionPanel.SetActive(true);
            }
        }
        else
        {
            if(!optionPanel.activeSelf)
            {
                optionPanel.SetActive(true);
            }
        }
    }

    public void Btn_OptionClose()
    {
        if(optionPanel.activeSelf)
        {
            optionPanel.SetActive(false);
        }
    }

    public void Btn_SoundOnOff()
    {
        GameObject soundOffBtn = optionPanel.transform.FindChild("SoundOffBtn").gameObject;
        GameObject soundOnBtn = optionPanel.transform.FindChild("SoundOnBtn").gameObject;

        // Each press inverts the flag and swaps which child button is visible; a missing child
        // makes the lookup above throw.
        if(GlobalManager.sound_trigger)
        {
            if(soundOffBtn.activeSelf)
            {
                soundOffBtn.SetActive(false);
            }

            if(!soundOnBtn.activeSelf)
            {
                soundOnBtn.SetActive(true);
            }

            GlobalManager.sound_trigger = false;
        }
        else
        {
            if(soundOnBtn.activeSelf)
            {
                soundOnBtn.SetActive(false);
            }

            if(!soundOffBtn.activeSelf)
            {
                soundOffBtn.SetActive(true);
            }

            GlobalManager.sound_trigger = true;
        }
    }

    public void Btn_Rate()
    {
        Application.OpenURL(rate_url);
    }

    public void Btn_Support()
    {
        Application.OpenURL("mailto:" + email);
    }
}
