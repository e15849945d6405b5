using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using DG.Tweening;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Security.Cryptography;

public class GlobalManager: MonoBehaviour
{    
    public static GlobalManager gm;

    public static string token;
    public static string userNo;
    public static string userId;
    public static string login;

    public static ulong credit;
    public static int vip;
    public static int vip_lv;
    public static string vip_bonus_list;

    public static int lst;
    public static int fst;
    public static int gem;

    public static bool daily_chk;
    public static string daily_bonus_list;

    public static string pushResult;
    public static string prmt_img;
    public static string prmt_id;
    public static int prmt_buy;

    [HideInInspector]
    public GameObject lobby;
    [HideInInspector]
    public GameObject stage;
    [HideInInspector]
    public GameObject userInfo;

    public static List<int> normalMathIds = new List<int>();
    public static List<int[]> normalMathData = new List<int[]>();
    public static List<int> freeSpinMathIds = new List<int>();
    public static List<int[]> freeSpinMathData = new List<int[]>();
    public static List<int> luckySpinsMathIds = new List<int>();
    public static List<int[]> luckySpinsMathData = new List<int[]>();
    public static List<int> luckyTimeMathIds = new List<int>();
    public static List<int[]> luckyTimeMathData = new List<int[]>();
    public static List<int[]> bonusMath = new List<int[]>();

    public static string androidGameId = "YOUR_ANDROID_GAME_ID";
    public static string iosGameId = "YOUR_IOS_GAME_ID";

    public static Dictionary<string, string> cookie = new Dictionary<string, string>();
    public static string guestId = string.Empty;

    public static bool sound_trigger = true;

    public static bool prmt_day = true;

    public static string api_svr = "https://api.slotgame.example";
    public static string res_svr = "http://res.slotgame.example";

    public GameObject connResult;
    public GameObject exitPanel;

    private float nextTime;
    private float checkInterval = 3f;

    void Awake()
    {
        gm = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
       
    }

    void Update()
    {   
        if(Time.time >= nextTime)
        {
            nextTime = Time.time + checkInterval;

            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                Time.timeScale = 0;
                if(!connResult.activeSelf)
                {
                    connResult.SetActive(true);
                } 
            }
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            GameObject managers = GameObject.Find("Managers");

            if(managers.GetComponent<UserInfo>() != null)
            {   
                if(managers.GetComponent<UserInfo>().vipBenefit.activeSelf)
                {
                    managers.GetComponent<UserInfo>().vipBenefit.SetActive(false);
                    return;
                }
                
                
                if(managers.GetComponent<UserInfo>().userInfoPanel.activeSelf)
                {
                    managers.GetComponent<UserInfo>().userInfoPanel.SetActive(false);
                    return;
                }
            }

            if(managers.GetComponent<GiftBox>() != null)
            {
                if(managers.GetComponent<GiftBox>().giftBoxPanel.activeSelf)
                {
                    managers.GetComponent<GiftBox>().giftBoxPanel.SetActive(false);
                    return;
                }
            }

            if(managers.GetComponent<PayTable>() != null)
            {
                if(managers.GetComponent<PayTable>().payTablePanel.activeSelf)
                {
                    managers.GetComponent<PayTable>().payTablePanel.SetActive(false);
                    return;
                }
            }

            if(managers.GetComponent<Option>() != null)
            {
                if(managers.GetComponent<Option>().optionPanel.activeSelf)
                {
                    managers.GetComponent<Option>().optionPanel.SetActive(false);
                    return;
                }
            }

            if(Shop.shop.shopPanel.activeSelf)
            {
                Shop.shop.shopPanel.SetActive(false);
                return;
            }
            
            if(managers.GetComponent<Lobby>() != null)
            {
                ShowExitPop();
                return;
            }

            if(managers.GetComponent<Stage>() != null)
            {
                if(!managers.GetComponent<Stage>().backToLobby.activeSelf)
                {
                    managers.GetComponent<Stage>().backToLobby.SetActive(true);
                    managers.GetComponent<Sound>().sourceMain.Pause();
                    Time.timeScale = 0;
                }
            }

        }
    }

    public void Btn_ConnectionRestartGame()
    {
        #if !UNITY_EDITOR
            AndroidJavaClass actbase = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = actbase.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass intentbase = new AndroidJavaClass("android.content.Intent");
            AndroidJavaClass pendingIntentbase = new AndroidJavaClass("android.app.PendingIntent");

            AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getBaseContext");
            AndroidJavaObject pkgmanager = context.Call<AndroidJavaObject>("getPackageManager");
            string pkgname = context.Call<string>("getPackageName");
            AndroidJavaObject intent = pkgmanager.Call<AndroidJavaObject>("getLaunchIntentForPackage", pkgname);

            AndroidJavaObject appcontext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            AndroidJavaObject pIntent = pendingIntentbase.CallStatic<AndroidJavaObject>("getActivity", appcontext, 123456, intent, pendingIntentbase.GetStatic<int>("FLAG_CANCEL_CURRENT"));

            AndroidJavaClass alarmManagerbase = new AndroidJavaClass("android.app.AlarmManager");
            AndroidJavaClass systembase = new AndroidJavaClass("java.lang.System");

            AndroidJavaObject manager = currentActivity.Call<AndroidJavaObject>("getSystemService", "alarm");
            long currTime = systembase.CallStatic<long>("currentTimeMillis") + 500;
            manager.Call("set", alarmManagerbase.GetStatic<int>("RTC"), currTime, pIntent);

            systembase.CallStatic("exit", 0);
        #endif
    }

    public void localSave(bool send)
    {
        PlayerPrefs.SetString("userNo", userNo);
        PlayerPrefs.SetString("userId", userId);
        PlayerPrefs.SetString("login", login);

        PlayerPrefs.SetInt("vip_point", vip);
        PlayerPrefs.SetInt("vip_class", vip_lv);
        PlayerPrefs.SetString("vip_bonus", vip_bonus_list);

        PlayerPrefs.SetString("credit", credit.ToString());
        PlayerPrefs.SetInt("lst", lst);
        PlayerPrefs.SetInt("fst", fst);
        PlayerPrefs.SetInt("gem", gem);

        PlayerPrefs.SetString("guestId", guestId);

        if(send)
        {
            SetUserInvenItems();
        }
    }

    private void SetUserInvenItems()
    {
        WWWForm form = new WWWForm();
		form.AddField("act", "setUserInvenItems");
		form.AddField("userNo", userNo);
		form.AddField("credit", Encrypt(credit.ToString()));
		form.AddField("lst", Encrypt(lst.ToString()));
		form.AddField("fst", Encrypt(fst.ToString()));
		form.AddField("gem", Encrypt(gem.ToString()));

        WWW www = new WWW(api_svr, form.data, cookie);

		StartCoroutine(SetUserInvenItemsRequest(www));
    }

	private IEnumerator SetUserInvenItemsRequest(WWW www)
    {
        yield return www;

        if(www.error == null)
        {
            IDictionary json = (IDictionary) Json.Deserialize(www.text);

            string res = json["res"].ToString();

            if(res == "success")
            {
                Debug.Log("DB Saved.");
            }
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }    
    }

    public void localLoad(bool take)
    {
        if(take)
        {
            GetUserInvenItems(take);
        }
        else
        {
            userNo = PlayerPrefs.GetString("userNo");
            userId = PlayerPrefs.GetString("userId");
            login = PlayerPrefs.GetString("login");
            
            vip = PlayerPrefs.GetInt("vip_point");
            vip_lv = PlayerPrefs.GetInt("vip_class");
            vip_bonus_list = PlayerPrefs.GetString("vip_bonus");
            
            credit = System.Convert.ToUInt64(PlayerPrefs.GetString("credit"));
            lst = PlayerPrefs.GetInt("lst");
            fst = PlayerPrefs.GetInt("fst");
            gem = PlayerPrefs.GetInt("gem");
            
            guestId = PlayerPrefs.GetString("guestId");
        }
    }

    private void GetUserInvenItems(bool take)
    {
        WWWForm form = new WWWForm();
		form.AddField("act", "getUserInfos");
		form.AddField("userId", PlayerPrefs.GetString("userId"));

        WWW www = new WWW(api_svr, form.data, cookie);

		StartCoroutine(GetUserInvenItemsRequest(www, take));
    }

	private IEnumerator GetUserInvenItemsRequest(WWW www, bool take)
    {
        yield return www;

        if(www.error == null)
        {
            Debug.Log(www.text);

            IDictionary json = (IDictionary) Json.Deserialize(www.text);
            
            userNo = json["userNo"].ToString();
            userId = json["userId"].ToString();
            credit = System.Convert.ToUInt64(json["coin"].ToString());
            lst = System.Convert.ToInt32(json["lst"].ToString());
            fst = System.Convert.ToInt32(json["fst"].ToString());
            gem = System.Convert.ToInt32(json["gem"].ToString());
            vip = System.Convert.ToInt32(json["vip"].ToString());
            vip_lv = System.Convert.ToInt32(json["vip_lv"].ToString());

            if(take)
            {
                if(stage != null)
                {
                    stage.GetComponent<Stage>().ReloadCredits();
                }

                if(lobby != null)
                {
                    lobby.GetComponent<Lobby>().ReloadCredits();
                }

                if(userInfo != null)
                {
                    userInfo.GetComponent<UserInfo>().GetInfo();
                }
            }

            localSave(false);
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }    
    }

    public void LogSlots(string stage, string type, ulong val)
    {
        WWWForm form = new WWWForm();
		form.AddField("act", "logSlots");
        form.AddField("stage", stage);
        form.AddField("type", type);
        form.AddField("val", val.ToString());

        WWW www = new WWW(api_svr, form.data);

		StartCoroutine(LogSlotsRequest(www));
    }

	private IEnumerator LogSlotsRequest(WWW www)
    {
        yield return www;

        if(www.error == null)
        {
            IDictionary json = (IDictionary) Json.Deserialize(www.text);

            string res = json["res"].ToString();

            if(res == "success")
            {
                Debug.Log("Log Saved.");
            }
            else if(res == "close")
            {
                Debug.Log("Log Closed.");
            }
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }    
    }

    public void PushInit()
    {
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER"
            , delegate(string message, Dictionary<string, object> additionalData, bool isActive)
        {
            HandleNotification(message, additionalData, isActive);
        });

        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.DEBUG, OneSignal.LOG_LEVEL.DEBUG);
        OneSignal.EnableInAppAlertNotification(true);
    }

    public string makecurrency(string str)
    {
        if(str.Contains("."))
        {
            string[] strArr = str.Split('.');
            return string.Format("{0:#,0}.{1}", double.Parse(strArr[0]), strArr[1]);
        }

        return string.Format("{0:#,0}", double.Parse(str));
    }

    public void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
	}

    public string Encrypt(string str)
	{
        RijndaelManaged rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.KeySize = 256;
        rijndaelCipher.BlockSize = 128;
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.Zeros;
        rijndaelCipher.Key = System.Text.UTF8Encoding.UTF8.GetBytes(token);
        rijndaelCipher.IV = new byte[16];

        ICryptoTransform transform = rijndaelCipher.CreateEncryptor(rijndaelCipher.Key, rijndaelCipher.IV);
        byte[] encrypted = null;

        using (MemoryStream memStream = new MemoryStream())
        {
            using (CryptoStream cryptStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
            {
                byte[] dataToEncrypt = System.Text.UTF8Encoding.UTF8.GetBytes(str);
                cryptStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
            }
            encrypted = memStream.ToArray();
        }

        rijndaelCipher.Clear();
        return System.Convert.ToBase64String(encrypted);
    }

    public void LocalPush(string title, int time)
    {
        OneSignal.GetIdsAvailable((userId, pushToken) => {
            if (pushToken != null) {
                Dictionary<string, object> notification = new Dictionary<string, object>();
                notification["contents"] = new Dictionary<string, string>() { { "en", title } };
                notification["include_player_ids"] = new List<string>() { userId };
                notification["send_after"] = System.DateTime.Now.ToUniversalTime().AddSeconds(time).ToString("U");
                
                OneSignal.PostNotification(notification, (responseSuccess) => {
                    Debug.Log("Successfully Local Push Send.");
                }, (responseFailure) => {
                    Debug.Log("Failed Local Push Send.");
                });
            }
            else
            {
                Debug.Log("This Device is not Registered.");
            }
        });
    }

    public void ShowExitPop()
    {
        if(!exitPanel.activeSelf)
        {
            exitPanel.SetActive(true);
        }
    }

    public void Btn_ShowExitPop_Yes()
    {
        localSave(true);
        Application.Quit();
    }

    public void Btn_ShowExitPop_No()
    {
        if(exitPanel.activeSelf)
        {
            exitPanel.SetActive(false);
        }
    }

}
