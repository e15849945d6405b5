/*
 * Moves this object along a cubic Bézier path that is sampled once, in Start, from the local
 * positions of four anchor objects into CurveList. SetPoint arms the motion (setting bTest does
 * the same from Update), and FixedUpdate then places the object on one stored point per physics
 * step. At point 33 it enlarges the Stage's win text and starts the coin roll on the "Managers"
 * RollingNumber2. At point 60 it restores the text scale and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BezierCurveCreate : MonoBehaviour {
    public GameObject mStartPos;
    public GameObject mEndPos;
    public GameObject mC1;
    public GameObject mC2;
    public float fCurvePoint = 0.5f;
    public float fPlayTime = 1f;
    /// <summary>
    /// Set by SetPoint and cleared when the run ends, so FixedUpdate does nothing while this is
    /// false.
    /// </summary>
    private bool mUpdate;
    private float mNowTime;
    /// <summary>
    /// Index of the next point in CurveList to apply. FixedUpdate reads it up to 59, and CurveList
    /// always holds at least 60 entries.
    /// </summary>
    public int mIndex;
    public List<Vector3> CurveList = new List<Vector3> ();
    public bool mMove = false;
    /// <summary>
    /// Control points in curve order: start, first control, second control, end.
    /// </summary>
    Vector3[] cp = new Vector3[4];
    /// <summary>
    /// Inspector trigger: Update calls SetPoint once and clears the flag.
    /// </summary>
    public bool bTest = false;

    private RollingNumber2 rn;
    private Stage stage;

    void Awake () {
        rn = GameObject.Find ("Managers").GetComponent<RollingNumber2> ();
    }

    /// <summary>
    /// The path is sampled only here, so moving the anchor objects later leaves CurveList
    /// unchanged.
    /// </summary>
    void Start () { 
        ComputeBezier ();
        stage = GameObject.Find ("Managers").GetComponent<Stage> ();
    }

    void Update () {

        if (bTest) {
            SetPoint ();
            bTest = false;
        }

    }

    void FixedUpdate () {
        if (mUpdate) {
            // Only an outside write to the public mIndex can make it negative; that stops the
            // motion without hiding the object.
            if (mIndex < 0) {
                mUpdate = false;
                mMove = false;
            } else {
                if (mIndex >= 1) {
                    // Point 33 is about halfway through the 60-point run.
                    if (mIndex == 33) {
                        stage.winText.transform.localScale = new Vector3 (1.2f, 1.2f, 1f);
                        rn.startRollingCoins ();
                    }
                }
                if (mIndex >= 60) {
                    stage.winText.transform.localScale = new Vector3 (1f, 1f, 1f);
                    mUpdate = false;
                    mMove = false;
                    gameObject.SetActive (false);
                } else {
                    mNowTime += Time.deltaTime;
                    // mNowTime is reset only by SetPoint, so once the running total passes 0.017 s
                    // every later step advances one point.
                    if (mNowTime > 0.017) {
                        gameObject.transform.localPosition = CurveList[mIndex++];
                    }
                }
            }
        }
    }

    // Get Point ON cubic bezier curve
    Vector3 PointOnCubicBezier (float t) {
        // Bernstein form of the cubic. At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
        // Only x and y are interpolated.
        Vector3 a;
        float omt = 1f - t;
        float omt2 = omt * omt;
        float omt3 = omt2 * omt;
        float t2 = t * t;
        float t3 = t2 * t;
        a.x = omt3 * cp[0].x + 3f * t * omt2 * cp[1].x + 3f * t2 * omt * cp[2].x + t3 * cp[3].x;
        a.y = omt3 * cp[0].y + 3f * t * omt2 * cp[1].y + 3f * t2 * omt * cp[2].y + t3 * cp[3].y;
        // Depth is fixed at -10 whatever z the anchors have.
        a.z = -10f;
        return a;
    }

    public void SetPoint () {
        mNowTime = 0f;
        mIndex = 0;
        mUpdate = true;
        mMove = true;
    }

    // Update Bezier Point
    void ComputeBezier () {
        cp[0] = mStartPos.transform.localPosition;
        cp[3] = mEndPos.transform.localPosition;
        cp[1] = mC1.transform.localPosition;
        cp[2] = mC2.transform.localPosition;

        int i;
        float RatePerFrame, frameCnt;
        // Samples at 60 per second of fPlayTime. The default of 1 gives 60 samples with a step of
        // 1/59, so sample 59 lands exactly at t = 1.
        frameCnt = fPlayTime * 60f;
        int intframCnt = (int) frameCnt;
        CurveList.Clear ();
        // Dividing by count minus one makes the last sample reach the end point. For fPlayTime 0.5
        // that gives 30 samples with a step of 1/29, and the padding below adds 30 copies of the
        // end point.
        RatePerFrame = 1f / (intframCnt - 1f);

        for (i = 0; i < intframCnt; ++i) {
            Vector3 c = PointOnCubicBezier (i * RatePerFrame);
            CurveList.Add (c);
        }

        // Pads the list up to the 60 entries that FixedUpdate reads, with the end point.
        for (; i < 60; i++) {
            Vector3 c = PointOnCubicBezier (1f);
            CurveList.Add (c);
        }
    }
}
