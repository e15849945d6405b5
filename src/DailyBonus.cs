/*
 * Shows the daily bonus panel with each day's coin reward scaled by the VIP multiplier, marks the
 * days already passed and pulses the current day. The current day comes from the stored daily_cnt,
 * folded into 1..5. Collecting freezes the pulse and marks the day taken. After a short delay it
 * rolls the coin display up by the stored daily_coin and clears the daily check flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class DailyBonus : MonoBehaviour {

	public GameObject userDailyBonusPanel;
	public Text bonusText;

	private RollingNumber rn;

	// Use this for initialization
	void Start () {
		this.rn = this.gameObject.GetComponent<RollingNumber> ();
	}

	public void GetDailyBonus() {
		if (!userDailyBonusPanel.activeSelf) {
			userDailyBonusPanel.SetActive (true);
		}
			
		int userViplv = GlobalManager.vip_lv;
		// VIP levels start at 1, so level 1 reads index 0 of the multiplier table.
		int bonusMulti = Shop.vip_bonus [GlobalManager.vip_lv - 1];

		bonusText.text = "Enjoy x" + bonusMulti + " bonus now you are VIP Level " + userViplv;

		var dic = Json.Deserialize (GlobalManager.daily_bonus_list) as IDictionary;
		var items = dic ["result"] as IDictionary;

		GameObject panelObj = userDailyBonusPanel.transform.FindChild ("Panel").gameObject;

		// The result entries are keyed "0", "1", ... and entry i fills the Day(i+1) slot; for
		// example, a coin value of 1000 with multiplier 2 shows 2000 through makecurrency.
		for(int i = 0; i < items.Count; i++) {
			var item = items [i.ToString ()] as IDictionary;

			int dayCnt = i + 1;

			panelObj.transform.FindChild ("Day" + dayCnt + "_On").transform.FindChild ("AmountTxt").GetComponent<Text> ().text = GlobalManager.gm.makecurrency ((System.Convert.ToInt32 (item ["coin"]) * bonusMulti).ToString ());
			if (dayCnt == 5) {
				panelObj.transform.FindChild ("Day" + dayCnt + "_On").transform.FindChild ("GemTxt").GetComponent<Text> ().text = item ["gem"].ToString ();
			}

		}

		int daily_cnt = PlayerPrefs.GetInt ("daily_cnt");

		// Folds the counter into 1..5: 7 becomes 2, 10 becomes 0 and then 5, and 0 itself means
		// day 5.
		if (daily_cnt > 5) {
			daily_cnt %= 5;
		}

		if (daily_cnt == 0) {
			daily_cnt = 5;
		}
			
		for(int i = 1; i < daily_cnt; i++) {
			panelObj.transform.FindChild ("Day" + i + "_Off").gameObject.SetActive (true);
		}

		object[] parms = new object[] { panelObj, daily_cnt };
		// Started by name so Btn_Collect can stop it with StopCoroutine by the same name.
		StartCoroutine ("DailyBonusEffect", parms);

		panelObj.transform.FindChild ("Day" + daily_cnt + "_Off").transform.localScale = new Vector3 (1.1f, 1.1f, 1.0f);
		panelObj.transform.FindChild ("Day" + daily_cnt + "_On").transform.FindChild ("DayTxt").GetComponent<Text> ().color = new Color (1.0f, 0.0f, 0.0f, 175.0f / 255.0f);
		panelObj.transform.FindChild ("Day" + daily_cnt + "_Select").gameObject.SetActive (true);

	}

	private IEnumerator DailyBonusEffect(object[] parms) {

		GameObject panelObj = (GameObject)parms [0];
		int daily_cnt = (int)parms [1];

		bool trg = false;
		float size = 1.0f;

		for(; ; ) {

			if (!trg) {
				// Scale rises and falls between 1.0 and 1.1 at 0.4 per second, so each swing lasts
				// about a quarter second.
				size += Time.deltaTime * 0.4f;
				panelObj.transform.FindChild ("Day" + daily_cnt + "_On").transform.localScale = new Vector3 (size, size, 1.0f);
				if (size >= 1.1f) {
					trg = true;
				}
			} else {
				size -= Time.deltaTime * 0.4f;
				panelObj.transform.FindChild ("Day" + daily_cnt + "_On").transform.localScale = new Vector3 (size, size, 1.0f);
				if (size <= 1.0f) {
					trg = false;
				}
			}
			yield return null;
		}
	}

	public void Btn_Collect() {

		if (userDailyBonusPanel.activeSelf) {

			GameObject panelObj = userDailyBonusPanel.transform.FindChild ("Panel").gameObject;

			int daily_cnt = PlayerPrefs.GetInt ("daily_cnt");
			if (daily_cnt > 5) {
				daily_cnt %= 5;
			}
			if (daily_cnt == 0) {
				daily_cnt = 5;
			}

			StopCoroutine ("DailyBonusEffect");
			panelObj.transform.FindChild ("Day" + daily_cnt + "_On").transform.localScale = new Vector3 (1.1f, 1.1f, 1.0f);
			panelObj.transform.FindChild ("Day" + daily_cnt + "_Off").gameObject.SetActive (true);

			// Leaves the taken mark on screen for 1.25 seconds before the panel closes and the
			// coins roll.
			Invoke ("Btn_Collect_Close", 1.25f);
		}

	}

	private void Btn_Collect_Close() {
		
		int daily_coin = PlayerPrefs.GetInt ("daily_coin");
		ulong beforeUserCoins = GlobalManager.credit;
		ulong afterUserCoins = beforeUserCoins + (ulong)daily_coin;
		this.rn.StartRollingCoin (beforeUserCoins, afterUserCoins);
		userDailyBonusPanel.SetActive (false);
		GlobalManager.daily_chk = false;
	}

}
