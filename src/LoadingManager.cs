/*
 * Runs the startup chain behind the loading panel. It requests a token, looks up the user by a
 * saved guest id or a Google Play id, then loads the VIP bonus table, the promotion list and
 * image, and the shop list. When the daily bonus is due it loads that too, then saves and loads
 * scene 1. Each step starts the next from its coroutine once its response arrives, so the order is
 * fixed, and a failed request only logs its error and ends the chain. Results go into static
 * fields of GlobalManager and Shop, while daily_cnt, progress and isDone carry state between this
 * component's steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System.IO;
using System;
using System.ComponentModel;
using Stores;
using MiniJSON;
using System.Net;


using UnityEngine.UI;

public class LoadingManager : MonoBehaviour {

	public Text percent;
	public GameObject loadingPanel;
	public GameObject guestPanel;
	
	/// <summary>
	/// Server's daily count, kept from the user lookup so the daily bonus request and its key
	/// calculation can use it later.
	/// </summary>
	int daily_cnt = 0;
	/// <summary>
	/// progress holds the promotion download percentage, and isDone is set when that download ends
	/// or is skipped; StartProgress polls both.
	/// </summary>
	int progress = 0;
	bool isDone = false;

	/// <summary>
	/// Push and purchasing setup are started before the token request, and only the token request
	/// continues the chain.
	/// </summary>
	void Start () {

		if (!loadingPanel.activeSelf) {
			loadingPanel.SetActive (true);
		}
		GlobalManager.gm.PushInit ();
		Shop.shop.InitializePurchasing ();

		getToken ();

	}

	void getToken(){
		WWWForm form = new WWWForm ();
		form.AddField ("act", "getToken");
		WWW www = new WWW (GlobalManager.api_svr, form.data);
		StartCoroutine (getTokenRequest (www));
	}

	IEnumerator getTokenRequest(WWW www){
		yield return www;

		if (www.error == null) {

			//login
			if (www.responseHeaders.ContainsKey ("SET-COOKIE")) {
				// The cookie header is split on ';' and the first part naming PHPSESSID is kept as
				// the Cookie header, which getUserInfos sends back so the server sees the same
				// session.
				char[] splitter = {';'};

				string[] v = www.responseHeaders ["SET-COOKIE"].Split (splitter);

				foreach (string s in v) {

					if (string.IsNullOrEmpty (s)) {
						continue;
					}
					if (s.Contains ("PHPSESSID")) {
						Debug.Log ("find cookie");
						GlobalManager.cookie.Add ("Cookie", s);
						break;
					}
				}

				// The token is the raw response body, not JSON.
				GlobalManager.token = www.text;

				GooglePlayGames.PlayGamesPlatform.Activate ();

				// The imageShow pref is reset to 0 on every start.
				PlayerPrefs.SetInt ("imageShow", 0);

				//guest login
				if (PlayerPrefs.GetString ("guestId") != string.Empty) {

					// A guest id saved in prefs is reused; with no saved id the Google Play
					// sign-in path runs instead.
					GlobalManager.guestId = PlayerPrefs.GetString ("guestId");

					getUserInfos (PlayerPrefs.GetString ("guestId"));

				} else {

					//google play login
					Advertisement.Initialize (GlobalManager.androidGameId, true);
					GoogleGamePlay ();
				}
			}
		} else {
			Debug.Log ("WWW Error: "+ www.error);    
		}
	}

	/// <summary>
	/// Reached from the guest panel, which GoogleGamePlay shows when sign-in fails.
	/// </summary>
	public void Btn_GuestLogin(){
		
		if (guestPanel.activeSelf) {
			guestPanel.SetActive (false);
		}
		
		//guest login
		// A new id for each guest, so players on other days or devices never share one.
		string guestId = "Guest" + Guid.NewGuid ().ToString ("N");
		GlobalManager.guestId = guestId;
		getUserInfos (guestId);

	}
	void GoogleGamePlay(){
		
		if (guestPanel.activeSelf) {
			guestPanel.SetActive (false);
		}
		
		// A failed sign-in shows the guest panel so the player can choose guest login instead.
		Social.localUser.Authenticate ((bool success) => {
			if (success) {
				GooglePlayGames.PlayGamesLocalUser user = (GooglePlayGames.PlayGamesLocalUser)Social.localUser;
				
				Debug.Log (user.userName + user.id + user.Email);
				
				getUserInfos (user.id);
				
			} else {
				if (!guestPanel.activeSelf) {
					guestPanel.SetActive (true);
				}
			}
		});
	}

	/// <summary>
	/// Sends the session cookie from getTokenRequest, so it must run after that response has been
	/// handled.
	/// </summary>
	void getUserInfos(string userId){
		WWWForm form = new WWWForm ();
		form.AddField ("act", "getUserInfos");
		form.AddField ("userId", userId);
		form.AddField ("uuid",SystemInfo.deviceUniqueIdentifier);

		WWW www = new WWW (GlobalManager.api_svr, form.data, GlobalManager.cookie);

		StartCoroutine (getUserInfosRequest (www));
	}

	IEnumerator getUserInfosRequest(WWW www){
		yield return www;

		if (www.error == null) {
			Debug.Log(www.text);

			// Every key read below must be present in the response; coin is parsed as an unsigned
			// 64-bit value and the rest as 32-bit ints.
			IDictionary json = (IDictionary)Json.Deserialize (www.text);

			GlobalManager.userNo 	= json ["userNo"].ToString();
			GlobalManager.userId	= json ["userId"].ToString();
			GlobalManager.login 	= json ["login"].ToString();
			GlobalManager.credit    = Convert.ToUInt64( json ["coin"].ToString() );
			GlobalManager.lst       = Convert.ToInt32( json ["lst"].ToString() );
			GlobalManager.fst       = Convert.ToInt32( json ["fst"].ToString() );
			GlobalManager.gem       = Convert.ToInt32( json ["gem"].ToString() );

            GlobalManager.vip = Convert.ToInt32(json["vip"].ToString());
            GlobalManager.vip_lv = Convert.ToInt32(json["vip_lv"].ToString());
            GlobalManager.prmt_buy = Convert.ToInt32(json["prmt_chk"].ToString());

            daily_cnt = Convert.ToInt32 (json["daily_cnt"].ToString() );
			PlayerPrefs.SetInt ("daily_cnt", daily_cnt );
			// daily_chk is only ever set to true here, when the server reports 0; other values
			// leave the flag as it was.
			if (Convert.ToInt32(json ["daily_chk"].ToString ()) == 0) {
				GlobalManager.daily_chk = true;
			}



            GetVipClassBonus();
            

        } else {
			Debug.Log ("WWW Error: "+ www.error);    
		}
	}

    void GetVipClassBonus()
    {
        WWWForm form = new WWWForm();
        form.AddField("act", "getVipClassBonus");

        WWW www = new WWW(GlobalManager.api_svr, form.data);

        StartCoroutine(GetVipClassBonusRequest(www));
    }

    IEnumerator GetVipClassBonusRequest(WWW www)
    {
        yield return www;

        if (www.error == null)
        {
            IDictionary json = (IDictionary)Json.Deserialize(www.text);
           
            // The response is read as keys "0" to "Count-1", stored under int keys matching the
            // VIP level minus one.
            for(int i=0; i< json.Count; i++)
            {
                Shop.vip_bonus.Add(i, Convert.ToInt32(json[i.ToString()].ToString()));
            }

            GetPromotionList ();

        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }

    }


    void GetPromotionList()
    {
        WebClient wc = new WebClient();

        Stream stream = wc.OpenRead(new Uri(GlobalManager.res_svr + "/prmt/prmt_list.txt"));
        StreamReader sr = new StreamReader(stream);
        string line = string.Empty;
        // Each line is split on commas into image name and id, and a later line overwrites an
        // earlier one, so the last line wins.
        while ((line = sr.ReadLine()) != null)
        {
            string[] list = line.Split(',');
            GlobalManager.prmt_img = list[0];
            GlobalManager.prmt_id = list[1];
        }
        sr.Close();
        wc.Dispose();


        // prmt_day becomes true once the saved date is at least one whole day old; with no saved
        // date the flag is left unchanged.
        if (PlayerPrefs.HasKey("prmt_day"))
        { 
            string date_ = PlayerPrefs.GetString("prmt_day");
            TimeSpan ts = System.DateTime.Now - DateTime.Parse(date_);

            if (ts.Days >= 1) {
                GlobalManager.prmt_day = true;
            }
            else {
                GlobalManager.prmt_day = false;
            }
        }
        

        // The image is downloaded only when it is not already on disk; otherwise the chain goes
        // straight to the shop list.
        if (GlobalManager.prmt_img != string.Empty) {
            
            string filePath = GetPromotionImagePath();
            if (filePath == null)
            {
                GetShopList();
                return;
            }
            FileInfo targetFile = new FileInfo(filePath);
            if (targetFile.Exists)
            {
              
                GetShopList();

            }
            else
            {
                // The progress coroutine calls GetShopList once the download ends, so the chain
                // continues from it rather than from the download callback.
                StartCoroutine("StartProgress");
                DownloadPromotionImage();
            }
        }
        else
        {
            
            GetShopList();
        }

        
    }

    /// <summary>
    /// Resolves the image name under the persistent data folder and returns null if the result
    /// falls outside it. For example, "../x.png" resolves to the parent folder and yields null.
    /// </summary>
    private string GetPromotionImagePath()
    {
        string baseDir = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string fullPath = Path.GetFullPath(Path.Combine(baseDir, GlobalManager.prmt_img));
        if (!fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            return null;
        }
        return fullPath;
    }

    void DownloadPromotionImage()
    {
        string localFile = GetPromotionImagePath();
        if (localFile == null)
        {
            // Setting isDone lets StartProgress leave its loop and continue to the shop list when
            // there is no usable path.
            isDone = true;
            return;
        }

        WebClient wc = new WebClient();
        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Wc_DownloadFileCompleted);
        wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Wc_DownloadProgressChanged);


        Uri uri = new Uri(GlobalManager.res_svr + "/prmt/" + GlobalManager.prmt_img);

        // The local path is passed as the user state so the completion handler knows which file to
        // delete on failure.
        wc.DownloadFileAsync(uri, localFile, localFile);
    }

    void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // Only stored here; StartProgress shows it on the label each frame.
        progress = e.ProgressPercentage;

    }

    void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        ((WebClient)sender).Dispose();

        // Without its image the promotion is not shown; loading goes on either way. The empty file
        // a failed download leaves is removed, so the next start downloads it again.
        if (e.Error != null)
        {
            File.Delete((string)e.UserState);
            GlobalManager.prmt_img = string.Empty;
        }

        // Set on success and on failure alike, so loading never waits on the image.
        isDone = true;
    }

    IEnumerator StartProgress()
    {
        // Polls once per frame, updating the percent label, until isDone is set.
        while (progress <= 100 && !isDone)
        {
            percent.text = progress.ToString() + "%";

            yield return true;
        }

        GetShopList();

    }



    void GetShopList()
    {
        WWWForm form = new WWWForm();
        form.AddField("act", "getShopList");

        WWW www = new WWW(GlobalManager.api_svr, form.data);

        StartCoroutine(GetShopListRequest(www));
    }

    IEnumerator GetShopListRequest(WWW www)
    {
        yield return www;

        if (www.error == null)
        {
            Debug.Log(www.text);

            IDictionary json = (IDictionary)Json.Deserialize(www.text);

           
            // Each item is stored under its goods name as five strings, in the order qnt, qnt_bns,
            // pnt, pnt_bns, gem.
            IList lists = (IList)json["items"];


            for (int i = 0; i < lists.Count; i++)
            {
                IDictionary dic = (IDictionary)lists[i];
                Shop.shop_list.Add(dic["goods"].ToString(), new string[] { dic["qnt"].ToString(), dic["qnt_bns"].ToString(), dic["pnt"].ToString() , dic["pnt_bns"].ToString(), dic["gem"].ToString() } );
            }

            // Without the daily bonus flag the chain ends here, saving and loading scene 1.
            if (GlobalManager.daily_chk == true)
            {
                GetDailyBonusList();
            }
            else
            {
                GlobalManager.gm.localSave(false);
                SceneManager.LoadScene(1);
            }

            

        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }

    void GetDailyBonusList()
    {
        WWWForm form = new WWWForm();
        form.AddField("act", "getDailyBonusList");
        form.AddField("daily_cnt", daily_cnt);

        WWW www = new WWW(GlobalManager.api_svr, form.data);

        StartCoroutine(GetDailyBonusListRequest(www));
    }

    IEnumerator GetDailyBonusListRequest(WWW www)
    {
        yield return www;

        if (www.error == null)
        {
            Debug.Log(www.text);

            // The raw response is kept in GlobalManager before parsing.
            GlobalManager.daily_bonus_list = www.text;
            IDictionary json = (IDictionary)Json.Deserialize(www.text);

            IDictionary dic = (IDictionary)json["result"];

            // Maps the count onto one of five keys "0" to "4". For example, 7 becomes 2 and then
            // key "1"; 10 becomes 0, then 5, then key "4"; 3 gives key "2".
            if (daily_cnt > 5)
            {
                daily_cnt = daily_cnt % 5;
            } 
            if (daily_cnt == 0)
            {
                daily_cnt = 5;
            }

            daily_cnt -= 1;

            IDictionary list = (IDictionary)dic[daily_cnt.ToString()];

            // Needs vip_lv of at least 1 with a matching entry loaded by GetVipClassBonusRequest;
            // the bonus multiplies both rewards.
            int bns = Shop.vip_bonus[GlobalManager.vip_lv-1];
            int daily_coin = Convert.ToInt32(list["coin"].ToString()) * bns;
            int daily_gem = Convert.ToInt32(list["gem"].ToString()) * bns;

            PlayerPrefs.SetInt("daily_coin", daily_coin);
            PlayerPrefs.SetInt("daily_gem", daily_gem);
            
            // The rewards saved to prefs are subtracted from the loaded totals before the local
            // save.
            GlobalManager.credit -= (ulong)daily_coin;
            GlobalManager.gem -= daily_gem;

            GlobalManager.gm.localSave(false);
            SceneManager.LoadScene(1);

        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }

    }

}
