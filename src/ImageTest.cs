/*
 * Turns a downloaded texture into a sprite for the panel's Image child and shows the panel;
 * closing the panel stores imageShow as 1 in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageTest : MonoBehaviour {

	public GameObject obj;

	// Use this for initialization
	void Start () {

	}

	IEnumerator imgLoadRequest (WWW www)
	{
		yield return www;

		if (www.error == null) {
			// Takes a fixed 1000 by 563 pixel area from the texture's corner.
			Sprite sprite = Sprite.Create (www.texture, new Rect(0.0f, 0.0f, 1000.0f, 563.0f), Vector2.zero);
			obj.transform.FindChild ("Image").GetComponent<Image> ().sprite = sprite;

			if (!obj.activeSelf) {
				obj.SetActive (true);
			}

		} else {
			Debug.Log ("WWW Error: " + www.error);
		}
	}

	// Update is called once per frame
	void Update () {
		
	}

	public void Btn_Close() {
		if (obj.activeSelf) {
			PlayerPrefs.SetInt ("imageShow", 1);
			obj.SetActive (false);
		}
	}

}
