/*
 * Animates stage.coinsText counting up from stage.credits_before to GlobalManager.credit. The
 * coroutine adds a share of the gain each frame, clamps it at the target, and after about a second
 * writes the final value. stopRollingCoins cancels the count and shows the current credit at once.
 * stateCoroutine is non-null while a count is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RollingNumber2 : MonoBehaviour
{
    public object stateCoroutine;
    Stage stage;
    void Awake()
    {

    }
    // Use this for initialization
    void Start()
    {
        stage = gameObject.GetComponent<Stage>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void startRollingCoins()
    {
        ulong beforeUserCoins = stage.credits_before;
        ulong afterUserCoins = GlobalManager.credit;
        object[] parms = new object[2] { beforeUserCoins, afterUserCoins };
        stateCoroutine = StartCoroutine("coroutineRollingCoins", parms);
    }
    public void stopRollingCoins()
    {
        // Stopped by name, matching the string-based StartCoroutine call.
        StopCoroutine("coroutineRollingCoins");
        stage.coinsText.transform.localScale = new Vector3(1, 1, 1);
        stage.coinsText.text = GlobalManager.gm.makecurrency(GlobalManager.credit.ToString());
        stateCoroutine = null;
    }

    IEnumerator coroutineRollingCoins(object[] parms)
    {
        ulong beforeUserCoins = (ulong)parms[0];
        ulong afterUserCoins = (ulong)parms[1];
        float limitTime = 1f;
        ulong earningCoins = afterUserCoins - beforeUserCoins;

        while (true)
        {
            // The increment is paced to finish in about half a second; for example, a gain of 1000
            // at a deltaTime of 0.0167 adds about 33 per frame.
            double incValue = (float)earningCoins * (Time.deltaTime / 0.5f);
            beforeUserCoins += (ulong)incValue;

            if (beforeUserCoins > afterUserCoins)
                beforeUserCoins = afterUserCoins;

            stage.coinsText.text = GlobalManager.gm.makecurrency(beforeUserCoins.ToString());

            // Runs for about one second of frame time whatever the gain, then writes the exact
            // target.
            if (limitTime < 0)
                break;
            limitTime -= Time.deltaTime;
            yield return null;
        }
        stage.coinsText.text = GlobalManager.gm.makecurrency(afterUserCoins.ToString());
        stateCoroutine = null;
    }
}
