/*
 * Opens and closes the pay table panel and pages its Image child through the sprite array. Opening
 * is refused while the slot is busy or a bonus game is running; during auto spin, the call only
 * stops the auto spin. Paging wraps at both ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class PayTable : MonoBehaviour
{
    Stage stage;
    public GameObject payTablePanel;
    public Sprite[] sprite = new Sprite[5];
    GameObject img;
    /// <summary>
    /// Starts at 0, the first sprite page.
    /// </summary>
    int idx;
    // Use this for initialization
    void Start()
    {
        stage = gameObject.GetComponent<Stage>();
        img = payTablePanel.transform.FindChild("Image").gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Btn_PayTableOpen()
    {
        if (stage.slot.bAutoSpin)
        {
            stage.slot.Btn_AutoSpinStop();
            return;
        }
        if (stage.slot.state != SlotState.ready && stage.slot.state != SlotState.playingwins)
            return;

        if (stage.slot.bBonusGame)
            return;

        if (!payTablePanel.activeSelf)
            payTablePanel.SetActive(true);
    }

    public void Btn_PayTableClose()
    {
        if (payTablePanel.activeSelf)
            payTablePanel.SetActive(false);
    }

    public void Btn_Pre()
    {
        // For example, with five sprites, going back from page 0 shows page 4.
        idx--;
        if (idx <= -1)
            idx = sprite.Length - 1;

        img.GetComponent<Image>().sprite = sprite[idx];


    }
    public void Btn_Next()
    {
        idx++;
        if (idx >= sprite.Length)
            idx = 0;
        img.GetComponent<Image>().sprite = sprite[idx];

    }



}
