/*
 * Counts down to the next wheel bonus. On `Start` it fetches the remaining seconds from the
 * server, and `Update` then ticks once per elapsed second, showing HH:MM:SS until zero, when it
 * hides `timeBonusOff`. While `played` is true, which `MiniGame_Controller.ValidateRound` sets,
 * the countdown freezes. `CollectReward` turns a slot index into gems, credits, fst or lst in
 * `GlobalManager`, scaling all but gems by the VIP multiplier, and fills the result panel.
 * `Btn_Collect` notifies the server and saves; only a "success" reply restarts the countdown and
 * clears `played`.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using I2.MiniGames;

public class TimeBonus : MonoBehaviour
{
	public MiniGame _Game;
	public GameObject result;
	public GameObject timeBonusOff;
	public Text timeText;
	/// <summary>
	/// The default enum value is `start`, so the countdown runs from 10800 even before the server
	/// replies.
	/// </summary>
	private State state;
	/// <summary>
	/// The value is in seconds: 10800 is 3 hours.
	/// </summary>
	public float time = 10800;
	private float timeStep;
	private RollingNumber rn;
	private Lobby lobby;
	private Sound snd;
	/// <summary>
	/// Holds the credit balance from before the award, which `Btn_Collect` uses as the start of the
	/// rolling animation.
	/// </summary>
	private ulong credit;
	/// <summary>
	/// Set by `CollectReward` and read by `Btn_Collect`: 0 adds gems, 1 credits, 2 fst and 3 lst.
	/// </summary>
	private int item_type;
	/// <summary>
	/// Indices as used: 0 for credits, 1 for lst, 2 for fst and 3 for gems.
	/// </summary>
	public Sprite[] spriteObj = new Sprite[4];
	[HideInInspector] public bool played;
	private enum State {
		start,
		stop
	}

	// Use this for initialization
	void Start ()
	{
		// `RollingNumber`, `Lobby` and `Sound` must sit on the same GameObject as this component.
		rn = gameObject.GetComponent<RollingNumber>();
		lobby = gameObject.GetComponent<Lobby>();
		snd = gameObject.GetComponent<Sound>();

		WWWForm form = new WWWForm ();
		form.AddField ("act", "getUserTimeBonus");
		form.AddField ("userNo", GlobalManager.userNo);
		
		WWW www = new WWW (GlobalManager.api_svr,form.data);
		StartCoroutine (GetUserTimeBonusRequest (www));
	}

	private IEnumerator GetUserTimeBonusRequest (WWW www)
	{
		yield return www;
		if (www.error == null) {
			var dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			// get response
			time = Convert.ToSingle(dict ["time"].ToString ());
			state = State.start;
			timeStep = 0;
		} else {
			Debug.Log ("WWW Error: " + www.error);
		}	
	}

	// Update is called once per frame
	void Update ()
	{
		if(played == false)
		{
			switch (state) {
			case State.start:
				// A step fires after more than one second and subtracts exactly 1, so the
				// remainder carries over; for example, timeStep 1.02 leaves 0.02.
				timeStep += Time.deltaTime;
				if (timeStep > 1f) {
					if(time > 0)
					{
						time--;
						// `time` is decremented before display; for example, 3725 gives 1, 2, 5,
						// shown as "01:02:05".
						string hour = ((int)time / 3600).ToString();
						string minute = (((int)time % 3600) / 60).ToString();
						string second = (((int)time % 3600) % 60).ToString();
						
						if (hour.Length < 2)
							hour = "0" + hour; 
						if (minute.Length < 2)
							minute = "0" + minute; 					
						if (second.Length < 2)
							second = "0" + second; 					
						
						timeText.text = hour + ":" + minute + ":" + second;	
						
						timeStep -= 1f;
					}
					else
						state = State.stop;
				}
				break;
			case State.stop:
				// The stop state repeats these writes every frame until `played` is set.
				timeStep = 0;
				timeBonusOff.SetActive(false);
				timeText.text = "00:00:00";
				break;
			}
		}
	}

	public void CollectReward(int idx)
	{
		snd.PlaySound(2);

		GameObject fortune = GameObject.Find("TimeBonus");
		fortune.transform.localScale = new Vector3(1f,1f,1f);

		// Credit
		credit = GlobalManager.credit;
		// `vip_lv` indexes from 1, so it must be at least 1.
		int multi = Shop.vip_bonus[GlobalManager.vip_lv - 1];
		double gotCredit = 0;
		double upCredit = 0;
		
		Text txt_got = result.transform.FindChild("GetTxt").GetComponent<Text>();
		Text txt_upPer = result.transform.FindChild("VIPTxt").GetComponent<Text>();
		Text txt_total = result.transform.FindChild("TotalTxt").GetComponent<Text>();
		
		Image Img1 = result.transform.FindChild("Img1").GetComponent<Image>();
		Image Img2 = result.transform.FindChild("Img2").GetComponent<Image>();
		// Rotation is reset on each call because item types 2 and 3 tilt both images by 30
		// degrees.
		result.transform.FindChild("Img1").transform.rotation = Quaternion.Euler(0, 0, 0);
		result.transform.FindChild("Img2").transform.rotation = Quaternion.Euler(0, 0, 0);
		
		if(!result.activeSelf)
		{
			result.SetActive(true);
		}
		// An index outside 0–9 leaves `gotCredit` at 0 and keeps `item_type` from the previous
		// call.
		switch(idx)
		{
		case 0: // 5 Da
			item_type = 0;
			gotCredit = 5;
			break;
		case 1: // 500,000
			item_type = 1;
			gotCredit = 500000;
			break;
		case 2: // 2,000,000 K
			item_type = 1;
			gotCredit = 2000000;
			break;
		case 3: // 1 FST
			item_type = 2;
			gotCredit = 1;
			break;
		case 4: // 750,000 K
			item_type = 1;
			gotCredit = 750000;
			break;
		case 5: // 5,000,000 K
			item_type = 1;
			gotCredit = 5000000;
			break;
		case 6: // 1,000,000 K
			item_type = 1;
			gotCredit = 1000000;
			break;
		case 7: // 1 LST
			item_type = 3;
			gotCredit = 1;
			break;
		case 8: // 1,500,000 K
			item_type = 1;
			gotCredit = 1500000;
			break;
		case 9: // 500,000 K
			item_type = 1;
			gotCredit = 500000;
			break;
		}
		if (item_type == 0) {
			Img1.sprite = spriteObj[3];
			Img2.sprite = spriteObj[3];
			// Gems are not scaled by the VIP multiplier.
			GlobalManager.gem += (int)gotCredit;
			txt_got.text = gotCredit.ToString ();
			txt_upPer.text = "-";
			txt_total.text = gotCredit.ToString ();
		} else if (item_type == 1) {
			Img1.sprite = spriteObj[0];
			Img2.sprite = spriteObj[0];
			upCredit = gotCredit * multi;
			GlobalManager.credit += (ulong)upCredit;
			// Example with multi 2 and 500000: "500" has 3 characters, so it shows "500K"; the
			// total of 1000000 gives "1000", 4 characters, so it is divided again and shown as
			// "1.00M".
			gotCredit /= 1000f;
			if (gotCredit.ToString().Length < 4) {
				txt_got.text = gotCredit.ToString() + "K";
			} else {
				gotCredit /= 1000f;
				txt_got.text = gotCredit.ToString("F2") + "M";
			} 
			upCredit /= 1000f;
			if (upCredit.ToString().Length < 4) {
				txt_total.text = upCredit.ToString() + "K";
			} else {
				upCredit /= 1000f;
				txt_total.text = upCredit.ToString("F2") + "M";
			} 
			txt_upPer.text = multi.ToString ();
		} else if (item_type == 2) {
			Img1.sprite = spriteObj[2];
			Img2.sprite = spriteObj[2];
			result.transform.FindChild("Img1").transform.rotation = Quaternion.Euler(0, 0, 30);	
			result.transform.FindChild("Img2").transform.rotation = Quaternion.Euler(0, 0, 30);	
			upCredit = gotCredit * multi;
			GlobalManager.fst += (int)upCredit;
			txt_got.text = gotCredit.ToString ();
			txt_upPer.text = multi.ToString ();
			txt_total.text = upCredit.ToString ();
		} else if (item_type == 3) {
			Img1.sprite = spriteObj[1];
			Img2.sprite = spriteObj[1];
			result.transform.FindChild("Img1").transform.rotation = Quaternion.Euler(0, 0, 30);	
			result.transform.FindChild("Img2").transform.rotation = Quaternion.Euler(0, 0, 30);
			upCredit = gotCredit * multi;
			GlobalManager.lst += (int)upCredit;
			txt_got.text = gotCredit.ToString ();
			txt_upPer.text = multi.ToString ();
			txt_total.text = upCredit.ToString ();
		}
	}
	
	public void Btn_Collect ()
	{
		// The server call starts before the UI updates, and the countdown restarts only if it
		// succeeds.
		SetUserTimeBonus();
		if (result.activeSelf) {
			result.SetActive(false);
		}
		if (item_type == 1) {
			// Only credits animate, rolling from the pre-award balance to the new one.
			rn.StartRollingCoin (credit, GlobalManager.credit);
		}
		GlobalManager.gm.localSave(true);
		lobby.ReloadCredits();
	}  
	
	void SetUserTimeBonus()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("act", "setUserTimeBonus");
		form.AddField ("userNo", GlobalManager.userNo);
		
		WWW www = new WWW (GlobalManager.api_svr,form.data);
		StartCoroutine (SetUserTimeBonusRequest (www));
	}
	
	private IEnumerator SetUserTimeBonusRequest (WWW www)
	{
		yield return www;
		if (www.error == null) {
			var dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			// get response
			string res = dict ["res"].ToString ();
			
			if (res == "success") {
				time = 10800;
				timeBonusOff.SetActive(true);
				state = State.start;
				timeStep = 0;
				played = false;
				// The notification is scheduled one second after the new 10800-second countdown
				// ends.
				GlobalManager.gm.LocalPush ("Your Wheel Bonus is ready. Get it Now.",(int)time + 1);
			} else {
				Debug.Log ("Failed Update SetBonusTime.");
			}
		} else {
			Debug.Log ("WWW Error: " + www.error);
		}	
	}
}
