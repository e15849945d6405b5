/*
 * Shows the player's VIP status in a popup. Start calls GetInfo, which fills the texts from
 * GlobalManager and the Shop multiplier table. It then asks the API server for the point threshold
 * of each level and stores them in Shop.vip_bonus_list. Opening the panel animates the progress
 * bar in RollingEffect, which waits until those thresholds have arrived. GlobalManager.vip_lv is
 * 1-based, so level 1 uses index 0 of spriteObj and Shop.vip_bonus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.SceneManagement;
using UnityEngine.UI;

using System;
using MiniJSON;

public class UserInfo : MonoBehaviour {

    public GameObject userInfoPanel;
    public GameObject vipBenefit;
    public GameObject progress;

    public GameObject userInfoClassImg1;
    public GameObject userInfoClassImg2;
    public Sprite[] spriteObj = new Sprite[7];

    public GameObject googleLogin;
    public Text userName;
    public Text vipPoint;
    public Text coinVal;
    public Text ticketVal;
    public Text bonusVal;
    public Text fstVal;
    public Text progVal;

    // Use this for initialization
    void Awake() {
        // Registers this GameObject with the shared GlobalManager instance.
        GlobalManager.gm.userInfo = this.gameObject;
    }

    void Start() {
        GetInfo();//vip 포인트 받아오기
    }

     void Update() {}

    public void GetInfo() {
        // Emptying the list makes RollingEffect wait for the fresh thresholds instead of using the
        // old ones.
        Shop.vip_bonus_list.Clear();
        progress.GetComponent<Image>().fillAmount = 0f;
        userName.text = GlobalManager.userId;
        vipPoint.text = GlobalManager.gm.makecurrency(GlobalManager.vip.ToString());
        // One multiplier feeds all four texts; for example, multiplier 3 gives x3, x3, x3 and
        // x30K.
        int bonusMulti = Shop.vip_bonus[GlobalManager.vip_lv - 1];
        coinVal.text = "x" + bonusMulti;
        ticketVal.text = "x" + bonusMulti;
        bonusVal.text = "x" + bonusMulti;
        fstVal.text = "x" + (bonusMulti*10) + "K";

        userInfoClassImg1.GetComponent<Image>().sprite = spriteObj[GlobalManager.vip_lv - 1];
        GetVipBonusExpList();

    }

    //다음 vip레벨 달성에 필요한 점수
    private void GetVipBonusExpList() {
        WWWForm form = new WWWForm();
        // The server action is posted as the form field act, and the reply is read in
        // GetVipBonusExpListRequest.
        form.AddField("act", "getVipClassBonusExpList");	
        WWW www = new WWW(GlobalManager.api_svr, form.data);
        StartCoroutine(GetVipBonusExpListRequest(www));
    }

    //달성정보 json
    IEnumerator GetVipBonusExpListRequest(WWW www) {
        yield return www;
        if (www.error == null) {
            // The reply is a JSON object with keys "0", "1" and so on, and the value under each
            // becomes the int threshold at key i, so the keys must run from 0 to json.Count - 1.
            IDictionary json = (IDictionary)Json.Deserialize(www.text);
            for (int i = 0; i < json.Count; i++) {
                Shop.vip_bonus_list.Add(i, Convert.ToInt32(json[i.ToString()]));
            }

            // Below level 7 the text shows the next level's threshold at key vip_lv, so level 2
            // shows points / key 2. At level 7 it shows that level's own threshold at key 6.
            if (GlobalManager.vip_lv == 7) {
                progVal.text = GlobalManager.gm.makecurrency(GlobalManager.vip.ToString()) + " / " + GlobalManager.gm.makecurrency(Shop.vip_bonus_list[GlobalManager.vip_lv - 1].ToString());
            }
            else {
                progVal.text = GlobalManager.gm.makecurrency(GlobalManager.vip.ToString()) + " / " + GlobalManager.gm.makecurrency(Shop.vip_bonus_list[GlobalManager.vip_lv ].ToString());
            }
        }
        else {
            // On error nothing is stored, so progVal keeps its old text and RollingEffect keeps
            // waiting.
            Debug.Log("WWW Error: " + www.error);
        }
    }

    IEnumerator RollingEffect() {


        float startVal = 0.0f;
        // The thresholds are fetched again on every GetInfo; the bar waits for them.
        while (!Shop.vip_bonus_list.ContainsKey(GlobalManager.vip_lv))
            yield return null;
        // The fill fraction is points over the threshold at key vip_lv; for example, 500 / 2000 =
        // 0.25.
        float endVal = Convert.ToSingle(GlobalManager.vip) / Convert.ToSingle(Shop.vip_bonus_list[GlobalManager.vip_lv]);

        float limitTime = 2f;

        while (true) {
            // Grows 1.5 per second, so a full bar takes about 0.67 s. The loop still runs about 2
            // s, and the line after the loop snaps to the exact value.
            float inc = 1.5f * Time.deltaTime;
            startVal += inc;
            // Clamps the value so the bar never overshoots endVal while the loop keeps running.
            if (startVal > endVal)
                startVal = endVal;
            progress.GetComponent<Image>().fillAmount = startVal;
            if (limitTime <= 0f) break;
            limitTime -= Time.deltaTime;
            yield return null;
        }
        progress.GetComponent<Image>().fillAmount = endVal;
    }
    
    public void Btn_GoogleLogin() {
        // Clears the stored guest id, then restarts after one second. Invoke finds RestartGame by
        // its name, so renaming that method stops the call.
        PlayerPrefs.SetString("guestId", string.Empty);

        if (PlayerPrefs.GetString("guestId") == string.Empty) {
            Invoke("RestartGame", 1f);
        }
    }

    private void RestartGame() {
        GlobalManager.gm.Btn_ConnectionRestartGame();
    }

    public void Btn_UserInfoOpen() {
        if (!userInfoPanel.activeSelf) {//유저 정보 팝업 열기
            userInfoPanel.SetActive(true);
        }

        // The login button is shown only while a guest id is held.
        if ((GlobalManager.guestId != string.Empty) && !googleLogin.activeSelf) {
            googleLogin.SetActive(true);
        }
        
        userInfoClassImg2.GetComponent<Image>().sprite = spriteObj[GlobalManager.vip_lv - 1];

        if (GlobalManager.vip_lv == 7) {//단계의 vip 레벨이 7이면 바는 최대로
            progress.GetComponent<Image>().fillAmount = 1f;
        }
        else {
            // Started by name because StopCoroutine with a string, as used in Btn_UserInfoClose,
            // only stops coroutines started that way.
            StartCoroutine("RollingEffect");
        }
    }

    public void Btn_UserInfoClose() {
        StopCoroutine("RollingEffect");

        if (userInfoPanel.activeSelf) {//유저 정보 팝업 닫기
            userInfoPanel.SetActive(false);
        }
    }

    public void Btn_MoreBenefitOpen() {
        if (!vipBenefit.activeSelf) {//상위 단계 VIP혜택을 팝업 열기
            vipBenefit.SetActive(true);
        }
    }

    /// <summary>
    /// Closes both popups, unlike Btn_MoreBenefitBack, which closes only the benefit popup and
    /// leaves the user info panel open.
    /// </summary>
    public void Btn_MoreBenefitClose() {
        if (userInfoPanel.activeSelf) {
            userInfoPanel.SetActive(false);
        }

        if (vipBenefit.activeSelf) {//상위 단계 VIP혜택을 팝업 닫기
            vipBenefit.SetActive(false);
        }
    }

    public void Btn_MoreBenefitBack() {
        if (vipBenefit.activeSelf) {//상위 단계 VIP혜택을 팝업 닫기
            vipBenefit.SetActive(false);
        }
    }

}
