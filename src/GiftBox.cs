/*
 * Shows the player's gift box: a server-side list of gifts shown eight per page in a slot grid,
 * with a blinking badge while gifts wait. Every request goes to GlobalManager.api_svr as a form
 * with an act field and userNo, and a coroutine handles each reply once the WWW finishes. Opening
 * first resets the eight slots and the paging buttons, then asks for the count; because isOpen is
 * set, that count reply goes on to load the items. itemList holds each visible slot's server gift
 * number at the slot's index, and taking a single gift relies on that. Each take reply refreshes
 * the count and the page total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class GiftBox : MonoBehaviour {

	public GameObject giftBoxPanel;
	public GameObject giftBoxNewEffect;
	/// <summary>
	/// Icons by item number: itemNo n uses entry n-1, so item numbers in the list replies must run
	/// 1..4.
	/// </summary>
	public Sprite[] GiftObj = new Sprite[4];

	[HideInInspector]
	public int   giftBoxCount;

	[HideInInspector]
	public int GiftBoxTakeItemBtnIdx;
	[HideInInspector]
	public int lastPageCount;
	[HideInInspector]
	public int pageCount = 1;

	/// <summary>
	/// The eight slot objects and their taken overlays, filled by OpenGiftBox; the reply handlers
	/// assume it ran first.
	/// </summary>
	private GameObject[] items = new GameObject[8];
	private GameObject[] okayBGs = new GameObject[8];
	private GameObject[] okayMarks = new GameObject[8];
	private GameObject prevBtn;
	private GameObject nextBtn;
	private Text totalCount;

	private ArrayList itemList = new ArrayList ();

	private bool isOpen = false;

	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {

	}
		
	public void GetGiftBoxCount() {
		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "getUserGiftBoxCount");
		reg.AddField ("userNo", GlobalManager.userNo);

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GetGiftBoxCountRequest (www));
	}

	private IEnumerator GetGiftBoxCountRequest(WWW www) {
		yield return www;

		if (www.error == null) {

			var json = Json.Deserialize (www.text) as IDictionary;
			int count = System.Convert.ToInt32 (json ["count"].ToString ());
			this.giftBoxCount = count;

			// Pages of eight, rounded up: 17 gifts give 2.125 and so 3 pages, while 0 gifts give
			// 0.
			double page = count / 8.0f;
			this.lastPageCount = (ushort)System.Math.Ceiling (page);

			if (count > 0) {
				if (!giftBoxNewEffect.activeSelf) {
					giftBoxNewEffect.SetActive (true);
				}
				// Started by name so the open-panel branch below, which names it too, can stop it.
				StartCoroutine ("GiftBoxNewEffect");
			}

			// When the panel is being opened, the badge gives way to the list of page 1.
			if (isOpen) {
				StopCoroutine ("GiftBoxNewEffect");
				if (giftBoxNewEffect.activeSelf) {
					giftBoxNewEffect.SetActive (false);
				}
				GetGiftBoxItems ();
			}

		} else {
			Debug.Log ("WWW Error: " + www.error);
		}
	}

	private IEnumerator GiftBoxNewEffect() {
		bool trg = false;
		float time = 1.0f;

		for(; ; ) {

			if (!trg) {
				
				// The badge stays hidden while time climbs from 1.0 to 1.1 at 0.2 per second and
				// stays shown while it falls back, about half a second each.
				time += Time.deltaTime * 0.2f;

				if (giftBoxNewEffect.activeSelf) {
					giftBoxNewEffect.SetActive (false);
				}
					
				if (time >= 1.1f) {
					trg = true;
				}
			}
			else {

				time -= Time.deltaTime * 0.2f;

				if (!giftBoxNewEffect.activeSelf) {
					giftBoxNewEffect.SetActive (true);
				}
					
				if (time <= 1.0f) {
					trg = false;
				}
			}
			yield return null;
		}

	}

	/// <summary>
	/// GiftBox Open
	/// </summary>
	public void OpenGiftBox() {
		
		// Set before the count request so its reply goes on to load the items.
		this.isOpen = true;

		for (int i = 0; i < 8; i++) {
			items [i] = giftBoxPanel.transform.FindChild ("ItemBG").transform.FindChild ("Item" + i).gameObject;

			if (!items [i].activeSelf) {
				items [i].SetActive (true);
			}
				
			okayBGs [i] = items [i].transform.FindChild ("OkayBG").gameObject;
			okayMarks [i] = items [i].transform.FindChild ("OkayImage").gameObject;

			if (okayBGs [i].activeSelf && okayMarks [i].activeSelf) {
				okayBGs [i].SetActive (false);
				okayMarks [i].SetActive (false);
			}

			if (items [i].activeSelf) {
				items [i].SetActive (false);	
			}
		}

		this.prevBtn = giftBoxPanel.transform.FindChild ("Bottom").transform.FindChild ("PrevBtn").gameObject;
		this.nextBtn = giftBoxPanel.transform.FindChild ("Bottom").transform.FindChild ("NextBtn").gameObject;

		if (prevBtn.activeSelf) {
			prevBtn.SetActive (false);
		}

		if (nextBtn.activeSelf) {
			nextBtn.SetActive (false);
		}

		// Same count request as GetGiftBoxCount; its reply continues into GetGiftBoxItems while
		// isOpen is true.
		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "getUserGiftBoxCount");
		reg.AddField ("userNo", GlobalManager.userNo);

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GetGiftBoxCountRequest (www));
	}

	private void GetGiftBoxItems() {

		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "getUserGiftBoxList");
		reg.AddField ("userNo", GlobalManager.userNo);
		reg.AddField ("page", 1);

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GetGiftBoxItemsRequest (www));
	}

	private IEnumerator GetGiftBoxItemsRequest(WWW www) {
		
		yield return www;

		if (www.error == null) {

			var json = Json.Deserialize (www.text) as IDictionary;

			// A res of close means maintenance: the message goes to the shop's result panel and
			// the gift panel is left as it is.
			if (json ["res"] != null && json ["res"].ToString () == "close") {
				Shop shop = GameObject.Find ("ShopManager").GetComponent<Shop> ();

				if (!shop.resultPanel.activeSelf) {
					shop.resultPanel.SetActive (true);
				}

				Text t = shop.transform.FindChild ("Result").FindChild ("Descryption").GetComponent<Text> ();
				t.text = "Service maintenance.";
			}
			else {

				if (!giftBoxPanel.activeSelf) {
					giftBoxPanel.SetActive (true);
				}

				// Clears all eight slots first, so slots beyond the reply's item count stay hidden
				// and every slot button can be pressed again.
				for (int i = 0; i < 8; i++) {
					if (okayBGs [i].activeSelf) {
						okayBGs [i].SetActive (false);
					}

					if (okayMarks [i].activeSelf) {
						okayMarks [i].SetActive (false);
					}

					Button itemBtn = items [i].GetComponent<Button> ();

					if (!itemBtn.interactable) {
						itemBtn.interactable = true;
					}

					if (items [i].activeSelf) {
						items [i].SetActive (false);
					}

					itemList.Clear ();
				}

				totalCount = giftBoxPanel.transform.FindChild ("Bottom").transform.FindChild ("CountTxt").gameObject.GetComponent<Text> ();
				totalCount.text = "Total " + giftBoxCount + " Items";

				var lists = json ["items"] as IList;

				for (int i = 0; i < lists.Count; i++) {
					var dic = lists [i] as IDictionary;
					string no = dic ["no"].ToString ();
					// Assumes at most eight items per reply, one per slot.
					int itemNo = System.Convert.ToInt32 (dic ["itemNo"].ToString ());
					string quantity = dic ["quantity"].ToString ();

					// Item number 1 is shown as a currency amount; other quantities are shown as
					// sent.
					if (itemNo == 1) {
						quantity = GlobalManager.gm.makecurrency (quantity);
					}

					items [i].SetActive (true);
					items [i].GetComponentInChildren<Text> ().text = quantity;

					GameObject obj = items [i].transform.FindChild ("Image").gameObject;
					obj.GetComponentInChildren<Image> ().sprite = GiftObj [itemNo - 1];

					// Icons for items 1 and 4 are drawn at 70 percent scale.
					if (itemNo == 1 || itemNo == 4) {
						obj.transform.localScale = new Vector3 (0.7f, 0.7f, 1.0f);
					} else {
						obj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
					}

					// The slot index and the itemList index match, so Btn_GiftBoxTakeItem(num)
					// sends the gift number shown in slot num.
					itemList.Add (no);
				}

				if (lists.Count >= 1) {
					Button btn = GameObject.Find ("AllTakeBtn").GetComponent<Button> ();
					btn.interactable = true;
				}

				// Previous shows only after page 1 and next only before the last page; with 3
				// pages, on page 2 both show.
				if (pageCount > 1) {
					prevBtn.SetActive (true);
				} else if (pageCount == 1) {
					if (prevBtn.activeSelf) {
						prevBtn.SetActive (false);
					}
				}

				if (pageCount < lastPageCount) {
					if (!nextBtn.activeSelf) {
						nextBtn.SetActive (true);
					}
				} else if (pageCount == lastPageCount) {
					if (nextBtn.activeSelf) {
						nextBtn.SetActive (false);
					}
				}
			}
		} else {
			Debug.Log ("WWW Error: " + www.error);
		}
	}

	public void Btn_GiftBoxTakeItem(int num) {
		this.GiftBoxTakeItemBtnIdx = num;

		Button itemBtn = items[num].GetComponent<Button>();
		// Disabled before the request so the slot can't be sent twice while one is pending; if the
		// take does not succeed, it stays disabled until the list is loaded again.
		itemBtn.interactable = false;

		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "setGiftBoxItem");
		reg.AddField ("userNo", GlobalManager.userNo);
		reg.AddField ("giftItemNo", itemList [num].ToString ());

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GiftBoxTakeItemRequest (www, num));
	}

	private IEnumerator GiftBoxTakeItemRequest(WWW www, int num) {

		yield return www;

		if (www.error == null) {

			var json = Json.Deserialize (www.text) as IDictionary;

			if (json ["res"].ToString () == "success") {

				okayBGs [num].SetActive (true);
				okayMarks [num].SetActive (true);

				// The reply carries the new total, so the page count is recomputed the same way as
				// on load.
				giftBoxCount = System.Convert.ToInt32 (json ["count"].ToString ());
				totalCount.text = "Total " + giftBoxCount + " Items";

				double page = giftBoxCount / 8.0f;
				lastPageCount = (ushort)System.Math.Ceiling (page);

			}

		} else {
			Debug.Log ("WWW Error: " + www.error);
		}
	}

	public void Btn_GiftBoxTakeItemAll() {
		Button btn = GameObject.Find ("AllTakeBtn").GetComponent<Button> ();
		// Re-enabled only when a list reply holds at least one item.
		btn.interactable = false;

		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "setGiftBoxItemAll");
		reg.AddField ("userNo", GlobalManager.userNo);

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GiftBoxTakeItemAllRequest (www));
	}

	private IEnumerator GiftBoxTakeItemAllRequest(WWW www) {

		yield return www;

		if (www.error == null) {

			var json = Json.Deserialize (www.text) as IDictionary;

			if (json ["res"].ToString () == "success") {

				for (int i = 0; i < 8; i++) {

					if (items [i].activeSelf) {
						items [i].SetActive (false);
					}

				}

				giftBoxCount = System.Convert.ToInt32 (json ["count"].ToString ());
				totalCount.text = "Total " + giftBoxCount + " Items";

				// With everything taken there are no pages, so both paging buttons are hidden.
				lastPageCount = 0;

				if (prevBtn.activeSelf) {
					prevBtn.SetActive (false);
				}

				if (nextBtn.activeSelf) {
					nextBtn.SetActive (false);
				}

			}

		} else {
			Debug.Log ("WWW Error: " + www.error);
		}
	}

	public void Btn_GiftBoxPrevOrNext(bool trigger) {
		// True moves to the next page and false to the previous one; the buttons only show when
		// that page exists.
		if (trigger) {
			pageCount++;
		} else {
			pageCount--;
		}

		WWWForm reg = new WWWForm ();
		reg.AddField ("act", "getUserGiftBoxList");
		reg.AddField ("userNo", GlobalManager.userNo);
		reg.AddField ("page", this.pageCount);

		WWW www = new WWW (GlobalManager.api_svr, reg.data);

		StartCoroutine (GetGiftBoxItemsRequest (www));
	}

	public void Btn_GiftBox() {
		OpenGiftBox ();
	}

	public void Btn_Close() {

		if (this.giftBoxPanel.activeSelf) {
			this.giftBoxPanel.SetActive (false);

			// Resets paging to page 1 and clears isOpen so a later count reply only updates the
			// badge.
			this.giftBoxCount = 0;
			this.lastPageCount = 0;
			this.pageCount = 1;

			this.isOpen = false;
		}
		GlobalManager.gm.localLoad (true);
	}

}
