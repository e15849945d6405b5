/*
 * Declares a per-reel record of scatter hits and a holder of fixed product and path constants. The
 * record's constructor sets the reel index and gives every other field a neutral start value.
 */
using System;
using UnityEngine;

public struct SlotScatterHitData
{
    public bool wasAnticipating;
    public int reel;
    public int hits;
    public SetsType setType;
    public int setIndex;
    public string setName;
    public GameObject symbol;

    public SlotScatterHitData(int reelIndex) {
        reel = reelIndex;
        wasAnticipating = false;
        hits = 0;
        setType = SetsType.normal;
        setIndex = 0;
        setName = string.Empty;
        symbol = null;
    }
}

public class SlotGlobals
{
    public const string PRODUCT_NAME = "Slots Creator Pro";
    public const string PRODUCT_VERSION = "1.11";
    public const string COMPANY = "Example Games 2015";
    /// <summary>
    /// Asset-relative folder ending in a slash, so file names can be appended directly.
    /// </summary>
    public const string MATH_PATH = "Assets/SlotsCreatorPro/Math/";
}
