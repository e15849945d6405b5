/*
 * Counts a Text label up from a start amount to an end amount over about one second. The coroutine
 * is started by name so that StopRollingCoinCoroutine can cancel it by the same name and show the
 * stored end value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RollingNumber : MonoBehaviour {

	[HideInInspector]
	public System.Object stateCoroutine;

	[HideInInspector]
	ulong _endVal;

	public Text coinsText;		// 금액 표시 텍스트

	void Start () {
	
	}

	public void StartRollingCoin(ulong startVal, ulong endVal) {
		
		_endVal = endVal;
		coinsText.transform.localScale = new Vector3 (1.2f, 1.2f, 1f);
		System.Object[] parms = new System.Object[2] { startVal, endVal };
		stateCoroutine = StartCoroutine ("RollingCoinCoroutine", parms);
	}

	IEnumerator RollingCoinCoroutine(System.Object[] parms) {
		
		ulong startVal = (ulong)parms [0];
		ulong endVal = (ulong)parms [1];
		float limitTime = 1.0f;                      								// 갱신 제한시간은 1초
		ulong coinVal = endVal - startVal;
		while (true) {
			// Each frame adds the whole difference times deltaTime/0.5s. For example, 1000 coins
			// at 0.02s frames adds 40 each frame.
			double inc = ((float)coinVal) * (Time.deltaTime / 0.5f);					// 0.5초안에 모두 갱신
			startVal = startVal + ((ulong)inc);
			// This clamp keeps overshoot from the last steps from ever showing more than endVal.
			if (startVal > endVal)
				startVal = endVal;
			coinsText.text = GlobalManager.gm.makecurrency (startVal.ToString());
			if (limitTime <= 0.5f) {			// 0.5 초 후의 값은 강조하지 않는다.
				coinsText.transform.localScale = new Vector3 (1f, 1f, 1f);
			}
			// After one second the loop ends, and the exact end value is written.
			if (limitTime <= 0f)								// 시간초과
				break;

			limitTime -= Time.deltaTime;
			yield return null;                                  // 한 프레임 기둘린다
		}

        coinsText.text = GlobalManager.gm.makecurrency(endVal.ToString());
		GlobalManager.gm.localLoad (true);
	}

	public void StopRollingCoinCoroutine() {					// 더이상 대기하지 않을 경우 함수
		StopCoroutine ("RollingCoinCoroutine");
		coinsText.transform.localScale = new Vector3 (1f, 1f, 1f);
		coinsText.text = GlobalManager.gm.makecurrency(_endVal.ToString());
		stateCoroutine = null;
	}
}
