/*
 * Shows a promotion panel when `GlobalManager` holds a promotion id and image, the item is
 * unbought and `prmt_day` is set. The image is loaded from a file under `persistentDataPath`. The
 * buy button first asks the server whether the user already owns the promotion: a result of "1"
 * shows a message in the shop's result panel, and any other result hides the panel and buys
 * `prmt_id` through `Shop`. Closing hides the panel, stores the current time under "prmt_day" and
 * clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.IO;

public class Promotion : MonoBehaviour
{
	public GameObject promotionPanel;

	void Awake ()
	{
		if (GlobalManager.prmt_id != String.Empty && GlobalManager.prmt_img != String.Empty && GlobalManager.prmt_buy == 0 && GlobalManager.prmt_day == true) {
            if (promotionPanel.activeSelf == false) {
                promotionPanel.SetActive (true);
            }

			// The image file named by `prmt_img` must already exist in `persistentDataPath`.
			byte[] fileData = File.ReadAllBytes (Application.persistentDataPath + "/" + GlobalManager.prmt_img);
			Texture2D tex = new Texture2D(600,600);
			tex.LoadImage(fileData);
			// The sprite rectangle is fixed at 600×600, matching the size the texture is created
			// with.
			Sprite s = Sprite.Create(tex,new Rect(0,0,600,600),Vector2.zero);

			GameObject obj = promotionPanel.transform.FindChild ("Image").gameObject;
			// This takes the first `Image` found on the "Image" child or below it.
			obj.GetComponentInChildren<Image>().sprite = s;
		}
	}

	void Start ()
	{

	}

	public void Btn_BuyNow ()
	{
		WWWForm pForm = new WWWForm ();
		pForm.AddField ("act", "getPromotionCheck");
		pForm.AddField ("userNo", GlobalManager.userNo);
		
		WWW pWWW = new WWW (GlobalManager.api_svr,pForm.data);
		StartCoroutine (GetPromotionCheckRequest (pWWW));
	}
	
	private IEnumerator GetPromotionCheckRequest (WWW www)
	{
		yield return www;
		if (www.error == null) {
			var dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			// get response
			string res = dict ["result"].ToString ();
			if (res == "1") {
				Shop.shop.resultPanel.SetActive (true);
				Shop.shop.resultPanel.transform.FindChild ("Descryption").GetComponent<Text> ().text = "You Have Promotion Items Already. Thank you.";
			} else {
				// The purchase happens only while the panel is still open.
				if (promotionPanel.activeSelf == true) {
					promotionPanel.SetActive (false);
					Shop.shop.BuyProductID (GlobalManager.prmt_id);
				}
			}
		} else {
			Debug.Log ("WWW Error: " + www.error);
		}	
	}

	public void Btn_Close ()
	{
		if (promotionPanel.activeSelf == true) {
			promotionPanel.SetActive (false);

			// `localLoad` runs before the new timestamp is written.
			GlobalManager.gm.localLoad(true);
			PlayerPrefs.SetString("prmt_day", DateTime.Now.ToString());
			GlobalManager.prmt_day = false;
		}
	}

}
