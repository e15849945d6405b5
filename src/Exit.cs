/*
 * Escape opens the exit panel; Yes saves locally and then quits the application, and No hides the
 * panel.
 */
using UnityEngine;

public class Exit : MonoBehaviour
{

    public GameObject exitPanel;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !exitPanel.activeSelf)
        {
            exitPanel.SetActive(true);
        }
    }

    public void Btn_ExitYes()
    {
        GlobalManager.gm.localSave(true);

        Application.Quit();
    }
    public void Btn_ExitNo()
    {
        if (exitPanel.activeSelf)
            exitPanel.SetActive(false);
    }

}
