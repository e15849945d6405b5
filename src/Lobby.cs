/*
 * Runs the lobby screen: shows the player's balances and name, checks the gift box and daily bonus
 * on entry, and launches a game scene. Launching downloads five CSV tables one after another from
 * GlobalManager.res_svr for that scene number. It parses each table into GlobalManager lists,
 * deletes the files and then loads the scene asynchronously. The download loop and the WebClient
 * callbacks coordinate through the isDown, isDone and isFailed flags. The class also opens the
 * shop and animates the coin and gem counters up to new totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Net;
using System.IO;
using System.ComponentModel;
using MiniJSON;
using UnityEngine.SceneManagement;

public class Lobby : MonoBehaviour {

	private GiftBox gb;
	private DailyBonus db;

	public GameObject pausedPanel;

	public Text coinsText;
	public Text gemsText;
	public Text userInfoText;

	public Text freeTicketText;
	public Text luckyTicketText;
	private Text percentText;

	public int bonusCoins;

	/// <summary>
	/// Overall download percent, 0..100 across all five tables, written by the progress callback
	/// and shown by StartProgress.
	/// </summary>
	private int progress;
	private int mathIdx;
	/// <summary>
	/// True while a table's download is in flight, so the loop requests each table once;
	/// MathParsing clears it.
	/// </summary>
	private bool isDown;
	// Set by the WebClient callbacks on another thread while LoadScene waits for them.
	private volatile bool isDone;
	private bool isFailed;

	void Awake() {
		
		GameObject.Find ("ShopManager").GetComponent<Canvas> ().worldCamera = Camera.main;
		GameObject.Find ("GlobalManager").GetComponent<Canvas> ().worldCamera = Camera.main;

		coinsText.text = GlobalManager.gm.makecurrency(GlobalManager.credit.ToString ());
		gemsText.text = GlobalManager.gm.makecurrency(GlobalManager.gem.ToString ());

		// Ticket counts of 100 or more are shown as 99+.
		if (GlobalManager.fst >= 100) {
			freeTicketText.text = "99+";
		} else {
			freeTicketText.text = GlobalManager.fst.ToString();
		}

		if (GlobalManager.lst >= 100) {
			luckyTicketText.text = "99+";
		} else {
			luckyTicketText.text = GlobalManager.lst.ToString();
		}

		Shop.shop.lobby = this.gameObject;
		GlobalManager.gm.lobby = this.gameObject;
	}

	// Use this for initialization
	void Start () {
		PlayGamesPlatform.Activate ();

		this.gb = this.gameObject.GetComponent<GiftBox> ();
		this.db = this.gameObject.GetComponent<DailyBonus> ();

		PlayGamesLocalUser userInfo = (PlayGamesLocalUser)Social.localUser;
		// Falls back to the game's own user id when the Play Games user has no name.
		if (userInfo.userName != string.Empty) {
			userInfoText.text = userInfo.userName;
		} else {
			userInfoText.text = GlobalManager.userId;
		}


		this.gb.GetGiftBoxCount ();

		// The daily check flag decides between opening the daily bonus panel and saving local
		// data.
		if (GlobalManager.daily_chk) {
			this.db.GetDailyBonus ();
		} else {
			GlobalManager.gm.localSave (true);
		}
	}

	/// <summary>
	/// Loads the scene.
	/// </summary>
	/// <param name="sceneNum">Scene number.</param>
	public void LoadScene(int sceneNum) {

		Debug.Log ("Scene Number:" + sceneNum);

		GameObject loadingPanel = GameObject.Find ("ShopManager").transform.FindChild ("Loading").gameObject;
		this.percentText = loadingPanel.transform.FindChild ("Percent").GetComponent<Text> ();
		if (!loadingPanel.activeSelf) {
			loadingPanel.SetActive (true);
		}

		GlobalManager.normalMathIds.Clear ();
		GlobalManager.normalMathData.Clear ();

		GlobalManager.freeSpinMathIds.Clear ();
		GlobalManager.freeSpinMathData.Clear ();

		GlobalManager.luckySpinsMathIds.Clear ();
		GlobalManager.luckySpinsMathData.Clear ();
			
		GlobalManager.luckyTimeMathIds.Clear ();
		GlobalManager.luckyTimeMathData.Clear ();

		GlobalManager.bonusMath.Clear ();

		progress = 0;
		StartCoroutine ("StartProgress");

		mathIdx = 0;
		// Spins until every table has been fetched and parsed. Each pass either starts the next
		// download or, once the completion callback has set isDone, parses the finished file and
		// moves to the next name.
		while (mathIdx < mathStr.Length) {
			if (!isDown) {
				isDown = true;
				this.MathDownload (mathStr [mathIdx], sceneNum);
			}

			if (isDone) {
				// A table that could not be downloaded ends the launch; the player stays in the
				// lobby.
				if (isFailed) {
					isDown = isDone = isFailed = false;
					StopCoroutine ("StartProgress");
					loadingPanel.SetActive (false);
					return;
				}
				this.MathParsing (mathStr [mathIdx]);
				mathIdx++;
			}
		}

		// The tables now live in GlobalManager, so the downloaded files are removed before the
		// scene loads.
		for (int i = 0; i < mathStr.Length; i++) {
			string fileName = mathStr [i] + ".csv";
			string filePath = Application.persistentDataPath + "/" + fileName;
			FileInfo fi = new FileInfo (filePath);

			if (fi.Exists) {
				fi.Delete ();
			}
		}
			
		StartCoroutine ("LoadSceneCoroutine", sceneNum);
	}

	private void MathDownload(string mathName, int sceneNum) {
		WebClient wc = new WebClient ();
		wc.DownloadFileCompleted += new AsyncCompletedEventHandler (Wc_DownloadFileCompleted);
		wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler (Wc_DownloadProgressChanged);

		string fileName = mathName + ".csv";
		string filePath = Application.persistentDataPath + "/" + fileName;
		FileInfo fi = new FileInfo (filePath);

		if (fi.Exists) {
			fi.Delete ();
		}

		// The scene number picks the folder on the resource server:
		// res_svr/math/<scene>/<name>.csv.
		Uri url = new Uri (GlobalManager.res_svr + "/math/" + sceneNum.ToString () + "/" + fileName);
		wc.DownloadFileAsync (url, filePath);

	}

	private void MathParsing(string mathName) {

		string fileName = mathName + ".csv";
		string filePath = Application.persistentDataPath + "/" + fileName;
			
		StreamReader sr = new StreamReader(filePath);
		string lastId = string.Empty;
		string line = string.Empty;

		if (mathName != "BonusMath") {
			while ((line = sr.ReadLine ()) != null) {

				string[] arrStr = line.Split (new char[] { ',' });

				// Rows are grouped by the id in column 1; an id enters the id list only when it
				// differs from the row before, so equal ids must be adjacent.
				if (lastId != arrStr [1]) {
					if (mathName == "NormalMath") {
						GlobalManager.normalMathIds.Add (System.Convert.ToInt16 (arrStr [1]));
					} else if (mathName == "FreeSpinMath") {
						GlobalManager.freeSpinMathIds.Add (System.Convert.ToInt16 (arrStr [1]));
					} else if (mathName == "LuckySpinsMath") {
						GlobalManager.luckySpinsMathIds.Add (System.Convert.ToInt16 (arrStr [1]));
					} else if (mathName == "LuckyTimeMath") {
						GlobalManager.luckyTimeMathIds.Add (System.Convert.ToInt16 (arrStr [1]));
					}
					lastId = arrStr [1];
				}

				// Columns 1 onward go to slots 0..5 and column 0 is dropped, so rows hold at most
				// seven columns; Convert.ToInt16 throws on values outside -32768..32767.
				int[] row = new int[6];

				for (int i = 1; i < arrStr.Length; i++) {
					row [i - 1] = System.Convert.ToInt16 (arrStr [i]);
				}

				if (mathName == "NormalMath") {
					GlobalManager.normalMathData.Add (row);
				} else if (mathName == "FreeSpinMath") {
					GlobalManager.freeSpinMathData.Add (row);
				} else if (mathName == "LuckySpinsMath") {
					GlobalManager.luckySpinsMathData.Add (row);
				} else if (mathName == "LuckyTimeMath") {
					GlobalManager.luckyTimeMathData.Add (row);
				}
			}
		} else {
			while ((line = sr.ReadLine ()) != null) {

				string[] arrStr = line.Split (new char[] { ',' });

				int[] row = new int[2];

				for (int i = 0; i < arrStr.Length; i++) {
					row [i] = System.Convert.ToInt16 (arrStr [i]);
				}

				GlobalManager.bonusMath.Add (row);
			}
		}
			
		sr.Close ();

		// Clearing both flags lets the LoadScene loop request the next table.
		isDown = false;
		isDone = false;

	}

	/// <summary>
	/// Worked example: the third table (mathIdx 2) at 50 percent gives (200 + 50) / 5 = 50.
	/// </summary>
	void Wc_DownloadProgressChanged (object sender, DownloadProgressChangedEventArgs e) {
		// Each of the five tables is a fifth of the whole; the event gives this table's share.
		progress = (mathIdx * 100 + e.ProgressPercentage) / 5;
	}

	void Wc_DownloadFileCompleted (object sender, AsyncCompletedEventArgs e) {

		((WebClient)sender).Dispose ();
		// isFailed is written before isDone, so the loop never sees isDone without the matching
		// failure flag.
		isFailed = e.Error != null;
		isDone = true;
	}

	private IEnumerator StartProgress() {
		
		while (this.progress <= 100 && !isDone) {
			this.percentText.text = this.progress.ToString () + "%";
			// The loop ends once a download is seen finished, or when LoadScene stops it.
			yield return true;
		}
	}

	private string[] mathStr = { "NormalMath", "FreeSpinMath", "LuckySpinsMath", "LuckyTimeMath", "BonusMath" };

	private IEnumerator LoadSceneCoroutine(int idx)
	{
		AsyncOperation ao = SceneManager.LoadSceneAsync (idx);

		while(!ao.isDone)
		{
			// Progress runs 0..1 and is shown as a rounded percent.
			this.percentText.text = Mathf.RoundToInt (ao.progress * 100.0f).ToString () + "%";
			yield return true;
		}
	}

	public void Btn_Shop(string section) {
		// Reloads local data, saves it, then asks the shop for the given section's list.
		GlobalManager.gm.localLoad (false);
		GlobalManager.gm.localSave (true);
		Shop.shop.Btn_GetShopList (section);
	}


    /// <summary>
    /// Same balance and ticket display as Awake, for use after the values change.
    /// </summary>
    public void ReloadCredits()
    {
        coinsText.text = GlobalManager.gm.makecurrency(GlobalManager.credit.ToString());
        gemsText.text = GlobalManager.gm.makecurrency(GlobalManager.gem.ToString());

        if (GlobalManager.fst >= 100) {
            freeTicketText.text = "99+";
        } else {
            freeTicketText.text = GlobalManager.fst.ToString();
        }

        if (GlobalManager.lst >= 100) {
            luckyTicketText.text = "99+";
        } else {
            luckyTicketText.text = GlobalManager.lst.ToString();
        }
    }

	public void startRollingCoins(ulong beforeUserCoins, ulong afterUserCoins, int beforeUserGems, int afterUserGems) {
		object[] parms = new object[] {beforeUserCoins, afterUserCoins, beforeUserGems, afterUserGems};
		StartCoroutine ("coroutineRollingCoins", parms);
	}

	private IEnumerator coroutineRollingCoins(object[] parms) {

		ulong beforeUserCoins = (ulong)parms[0];
		ulong afterUserCoins = (ulong)parms[1];
		int beforeUserGems = (int)parms [2];
		int afterUserGems = (int)parms [3];

		float limitTime = 1.0f;
		ulong earningCoins = afterUserCoins - beforeUserCoins;
		int earningGems = afterUserGems - beforeUserGems;
		float time = 0.13f;

		// Gem gains of 20, 30 and 50 take 0.2, 0.3 and 0.4 seconds to count up; any other gain
		// takes 0.13.
		if (earningGems == 20) {
			time = 0.2f;
		} else if (earningGems == 30) {
			time = 0.3f;
		} else if (earningGems == 50) {
			time = 0.4f;
		}
			
		for(;;)
		{
			// Coins advance by the gain times deltaTime / 0.5, reaching the total in about half a
			// second: a 1000-coin gain at 0.016 s per frame steps 32 a frame. Steps are truncated,
			// so a small gain can step 0.
			double coinStep = (float)earningCoins * (Time.deltaTime / 0.5f);
			double gemStep = earningGems * (Time.deltaTime / time);
			beforeUserCoins += (ulong)coinStep;
			beforeUserGems += (int)gemStep;

			// Clamping keeps the display from passing the totals.
			if (beforeUserCoins > afterUserCoins) {
				beforeUserCoins = afterUserCoins;
			}

			if (beforeUserGems > afterUserGems) {
				beforeUserGems = afterUserGems;
			}

			coinsText.text = GlobalManager.gm.makecurrency (beforeUserCoins.ToString ());
			gemsText.text = GlobalManager.gm.makecurrency (beforeUserGems.ToString ());

			// The loop runs for about one second whatever the speeds. The exact totals set below
			// then replace any amount the truncated steps fell short of.
			if (limitTime < 0.0f) {
				break;
			}

			limitTime -= Time.deltaTime;

			yield return null;
		}

		coinsText.text = GlobalManager.gm.makecurrency (afterUserCoins.ToString ());
		gemsText.text = GlobalManager.gm.makecurrency (afterUserGems.ToString ());
	}

}
