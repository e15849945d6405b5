/*
 * Plays a colour cycle on the SpriteRenderer of obj: the colour advances through a fixed 25-entry
 * table every 0.03 s and keeps running until ResetBGColor stops it and puts back the colour saved
 * on the first ChangeBGColor call. Each time the cycle reaches the end of the table, the table is
 * reversed in place. The colours therefore sweep back and forth rather than jumping from the last
 * entry to the first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangeColor : MonoBehaviour {
    public GameObject obj;
    private Color ori_color;
    private bool changing;

    /// <summary>
    /// Reversed in place by RainbowColor, so its order depends on how many passes have run, and a
    /// new cycle starts from whichever end is current.
    /// </summary>
    private Color32[] rainbow_colors = {
        new Color32 (241, 95, 95, 255),
        new Color32 (241, 110, 95, 255),
        new Color32 (242, 130, 96, 255),
        new Color32 (242, 150, 97, 255),
        new Color32 (242, 170, 97, 255),
        new Color32 (242, 190, 97, 255),
        new Color32 (242, 203, 97, 255),
        new Color32 (238, 206, 95, 255),
        new Color32 (232, 210, 93, 255),
        new Color32 (229, 216, 92, 255),
        new Color32 (210, 220, 92, 255),
        new Color32 (200, 225, 92, 255),
        new Color32 (188, 229, 92, 255),
        new Color32 (160, 229, 110, 255),
        new Color32 (140, 229, 120, 255),
        new Color32 (134, 229, 127, 255),
        new Color32 (120, 225, 150, 255),
        new Color32 (110, 215, 180, 255),
        new Color32 (92, 209, 229, 255),
        new Color32 (97, 190, 235, 255),
        new Color32 (100, 170, 245, 255),
        new Color32 (103, 153, 255, 255),
        new Color32 (120, 130, 255, 255),
        new Color32 (140, 110, 255, 255),
        new Color32 (165, 102, 255, 255)

    };

    void Start () {

    }

    void Update () {

    }

    public void ChangeBGColor () {
        // A call while the cycle runs keeps the colour saved at its start and restarts the one
        // cycle.
        if (!changing) {
            ori_color = obj.GetComponent<SpriteRenderer> ().color;
        }
        changing = true;
        // Stopping by name only affects coroutines started by name, which is why both calls use
        // the string form.
        StopCoroutine ("RainbowColor");
        StartCoroutine ("RainbowColor");
    }

    IEnumerator RainbowColor () {
        int i = 0;
        while (true) {
            obj.GetComponent<SpriteRenderer> ().color = rainbow_colors[i];
            i++;
            // After a reversal, index 0 holds the colour just shown, so the end colour stays for
            // two ticks at each turn.
            if (i == rainbow_colors.Length) {
                i = 0;
                System.Array.Reverse (rainbow_colors);
            }
            yield return new WaitForSeconds (0.03f);
        }
    }

    /// <summary>
    /// Stops the cycle and restores the saved colour. Clearing changing lets the next ChangeBGColor
    /// save a fresh colour.
    /// </summary>
    public void ResetBGColor () {
        StopCoroutine ("RainbowColor");
        obj.GetComponent<SpriteRenderer> ().color = ori_color;
        changing = false;
    }

}
