// The three scenes: what Unity's scene files would create (objects, children, inspector values, wiring).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.MiniGames;

public static class Scenes
{
    // Images drawn as a fill (bars, ticket buttons): `show` prints their fillAmount.
    public static readonly HashSet<Image> Filled = new HashSet<Image>();

    /// <summary>
    /// These indexes are the ones SceneManager.LoadScene uses: Program loads 0, and the lobby's
    /// GameBtn2 loads 2.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, BuildLoading);
        Engine.RegisterScene(1, BuildLobby);
        Engine.RegisterScene(2, BuildStage);
    }

    // ---- helpers ----
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // The parent is set before deactivation. A hidden object stays out of `show` and out of
        // GameObject.Find until the game activates it.
        if (parent != null) go.transform.SetParent(parent.transform);
        if (!active) go.SetActive(false);
        return go;
    }

    static Text Txt(string name, GameObject parent, string text = "", bool active = true)
    {
        var t = Make(name, parent, active).AddComponent<Text>();
        t.text = text;
        // White is the value Describe leaves out, so `show` prints a color only once the game
        // changes it.
        t.color = Color.white;
        return t;
    }

    static Image Img(string name, GameObject parent, string sprite = null, bool fill = false, bool active = true)
    {
        var i = Make(name, parent, active).AddComponent<Image>();
        if (sprite != null) i.sprite = Spr(sprite);
        // Registering makes `show` print this image's fill even at 1.
        if (fill) Filled.Add(i);
        return i;
    }

    static GameObject Btn(string name, GameObject parent, UnityAction onClick = null, bool active = true)
    {
        var go = Make(name, parent, active);
        var b = go.AddComponent<Button>();
        // Returns the GameObject, not the Button; callers that need the Button call GetComponent,
        // as the stage's bet buttons do.
        if (onClick != null) b.onClick.AddListener(onClick);
        return go;
    }

    static Sprite Spr(string name)
    {
        // A sprite carries only its name, which `show` prints in brackets.
        return new Sprite { name = name };
    }

    static Sprite[] Sprs(params string[] names)
    {
        var a = new Sprite[names.Length];
        for (int i = 0; i < a.Length; i++) a[i] = Spr(names[i]);
        return a;
    }

    static Sprite[] Sprs(string prefix, int n)
    {
        var names = new string[n];
        // Names run from prefix0 to prefix(n-1): Sprs("Sym", 10) gives Sym0 through Sym9.
        for (int i = 0; i < n; i++) names[i] = prefix + i;
        return Sprs(names);
    }

    static void Cam()
    {
        var c = Make("Main Camera");
        c.tag = "MainCamera";
        c.AddComponent<Camera>();
    }

    static void AddSound(GameObject m)
    {
        var s = m.AddComponent<Sound>();
        s.sourceMain = Make("SourceMain", m).AddComponent<AudioSource>();
        s.sourceStop = Make("SourceStop", m).AddComponent<AudioSource>();
        s.sourceBG = Make("SourceBG", m).AddComponent<AudioSource>();
        s.audioClips = new AudioClip[24];
        // 24 clips named Clip0 to Clip23; `show` reports the playing one as playing=ClipN.
        for (int i = 0; i < 24; i++) s.audioClips[i] = new AudioClip("Clip" + i);
    }

    static void AddOption(GameObject m, GameObject ui)
    {
        var o = m.AddComponent<Option>();
        o.email = "support@slotgame.example";
        o.rate_url = "https://play.google.com/store/apps/details?id=com.example.slotgame";
        o.optionPanel = Make("OptionPanel", ui, false);
        Btn("SoundOffBtn", o.optionPanel, o.Btn_SoundOnOff);
        // SoundOnBtn starts hidden while SoundOffBtn is shown, and both call the same toggle.
        Btn("SoundOnBtn", o.optionPanel, o.Btn_SoundOnOff, false);
        Btn("RateBtn", o.optionPanel, o.Btn_Rate);
        Btn("SupportBtn", o.optionPanel, o.Btn_Support);
        Btn("CloseBtn", o.optionPanel, o.Btn_OptionClose);
        // The opening button lives on the canvas itself, outside the hidden panel it opens.
        Btn("OptionBtn", ui, o.Btn_OptionOpen);
    }

    // ---- scene 0: Loading ----
    static void BuildLoading()
    {
        Cam();
        var g = Make("GlobalManager");
        g.AddComponent<Canvas>();
        var gm = g.AddComponent<GlobalManager>();
        // Both GlobalManager panels start hidden under the GlobalManager object.
        gm.connResult = Make("ConnResult", g, false);
        Txt("Message", gm.connResult, "Network connection lost.");
        Btn("RestartBtn", gm.connResult, gm.Btn_ConnectionRestartGame);
        gm.exitPanel = Make("ExitPanel", g, false);
        Txt("Message", gm.exitPanel, "Do you want to quit?");
        Btn("YesBtn", gm.exitPanel, gm.Btn_ShowExitPop_Yes);
        Btn("NoBtn", gm.exitPanel, gm.Btn_ShowExitPop_No);

        var sm = Make("ShopManager");
        sm.AddComponent<Canvas>();
        // Shop.Awake calls DontDestroyOnLoad, so this object and its panels stay through the lobby
        // and stage scenes.
        var shop = sm.AddComponent<Shop>();
        shop.shopPanel = Make("ShopPanel", sm, false);
        Txt("Title", shop.shopPanel, "SHOP");
        // The tabs pass "coin" or "ticket", and Btn_GetShopList fills the slots from shop_list
        // keys starting with that word and "_".
        Btn("CoinTab", shop.shopPanel, () => shop.Btn_GetShopList("coin"));
        Btn("TicketTab", shop.shopPanel, () => shop.Btn_GetShopList("ticket"));
        for (int i = 0; i < 8; i++)
        {
            // Each lambda captures its own copy k; capturing i would give every slot the loop's
            // final value of 8.
            int k = i;
            // Item slots start hidden; the child named Txt is where ItemText's label goes.
            Txt("Txt", Btn("Item" + i, shop.shopPanel, () => shop.Btn_Buy(k), false));
        }
        Btn("CloseBtn", shop.shopPanel, shop.Btn_ShopClose);
        shop.resultPanel = Make("Result", sm, false);
        // The child keeps the name Descryption because ShowResult looks it up by that exact name.
        Txt("Descryption", shop.resultPanel);
        Btn("CloseBtn", shop.resultPanel, shop.Btn_ResultClose);
        Txt("Percent", Make("Loading", sm, false), "0%");

        var m = Make("Managers");
        var lm = m.AddComponent<LoadingManager>();
        var ui = Make("Canvas");
        ui.AddComponent<Canvas>();
        // Only the loading panel is visible at start, with Percent at "0%".
        lm.loadingPanel = Make("LoadingPanel", ui);
        lm.percent = Txt("Percent", lm.loadingPanel, "0%");
        lm.guestPanel = Make("GuestPanel", ui, false);
        Txt("Message", lm.guestPanel, "Google sign-in failed. Play as guest?");
        Btn("GuestLoginBtn", lm.guestPanel, lm.Btn_GuestLogin);
    }

    // ---- scene 1: Lobby ----
    static void BuildLobby()
    {
        Cam();
        var m = Make("Managers");
        var ui = Make("Canvas");
        ui.AddComponent<Canvas>();

        var lobby = m.AddComponent<Lobby>();
        var top = Make("Top", ui);
        // Lobby counters start at "0" until the game writes real values.
        lobby.coinsText = Txt("CoinsTxt", top, "0");
        lobby.gemsText = Txt("GemsTxt", top, "0");
        lobby.userInfoText = Txt("NameTxt", top);
        lobby.freeTicketText = Txt("FreeTicketTxt", top, "0");
        lobby.luckyTicketText = Txt("LuckyTicketTxt", top, "0");
        Btn("CoinShopBtn", top, () => lobby.Btn_Shop("coin"));
        Btn("TicketShopBtn", top, () => lobby.Btn_Shop("ticket"));
        lobby.pausedPanel = Make("PausedPanel", ui, false);
        // The stage button loads scene 2, built by BuildStage.
        Btn("GameBtn2", ui, () => lobby.LoadScene(2));

        // Gift box
        var gb = m.AddComponent<GiftBox>();
        // Four gift sprites, in this order.
        gb.GiftObj = Sprs("GiftCoin", "GiftLuckyTicket", "GiftFreeTicket", "GiftGem");
        // GiftNew is a hidden child of GiftBoxBtn, so it sits on the button in `show`.
        gb.giftBoxNewEffect = Make("GiftNew", Btn("GiftBoxBtn", top, gb.Btn_GiftBox), false);
        gb.giftBoxPanel = Make("GiftBoxPanel", ui, false);
        var itemBG = Make("ItemBG", gb.giftBoxPanel);
        for (int i = 0; i < 8; i++)
        {
            int k = i;
            // Eight hidden gift slots, each with Txt, Image and the two hidden Okay images as
            // children; k keeps each slot's own index.
            var it = Btn("Item" + i, itemBG, () => gb.Btn_GiftBoxTakeItem(k), false);
            Txt("Txt", it);
            Img("Image", it);
            Img("OkayBG", it, "OkayBG", active: false);
            Img("OkayImage", it, "OkayMark", active: false);
        }
        var bottom = Make("Bottom", gb.giftBoxPanel);
        // Both page buttons start hidden: false asks for the previous page, true for the next.
        Btn("PrevBtn", bottom, () => gb.Btn_GiftBoxPrevOrNext(false), false);
        Btn("NextBtn", bottom, () => gb.Btn_GiftBoxPrevOrNext(true), false);
        Txt("CountTxt", bottom);
        Btn("AllTakeBtn", gb.giftBoxPanel, gb.Btn_GiftBoxTakeItemAll);
        Btn("CloseBtn", gb.giftBoxPanel, gb.Btn_Close);

        // Daily bonus
        var db = m.AddComponent<DailyBonus>();
        db.userDailyBonusPanel = Make("DailyBonusPanel", ui, false);
        db.bonusText = Txt("BonusTxt", db.userDailyBonusPanel);
        var days = Make("Panel", db.userDailyBonusPanel);
        // Day1 to Day5 each get an _On group with DayTxt and AmountTxt, and only day 5 adds
        // GemTxt. The _Off and _Select images are hidden siblings in the same panel, not children
        // of _On.
        for (int d = 1; d <= 5; d++)
        {
            var on = Make("Day" + d + "_On", days);
            Txt("DayTxt", on, "Day " + d);
            Txt("AmountTxt", on);
            if (d == 5) Txt("GemTxt", on);
            Img("Day" + d + "_Off", days, "DayTaken", active: false);
            Img("Day" + d + "_Select", days, "DaySelect", active: false);
        }
        Btn("CollectBtn", db.userDailyBonusPanel, db.Btn_Collect);

        // Time bonus wheel
        var tb = m.AddComponent<TimeBonus>();
        tb.spriteObj = Sprs("RewardCoin", "RewardLuckyTicket", "RewardFreeTicket", "RewardGem");
        var bar = Make("TimeBonusBar", ui);
        tb.timeText = Txt("TimeTxt", bar, "00:00:00");
        // Visible from the start with the WheelLocked sprite; the field holds its GameObject.
        tb.timeBonusOff = Img("TimeBonusOff", bar, "WheelLocked").gameObject;
        tb.result = Make("TimeBonusResult", ui, false);
        Txt("GetTxt", tb.result);
        Txt("VIPTxt", tb.result);
        Txt("TotalTxt", tb.result);
        Img("Img1", tb.result);
        Img("Img2", tb.result);
        Btn("CollectBtn", tb.result, tb.Btn_Collect);
        var wheel = Make("TimeBonus", ui);
        var game = wheel.AddComponent<MiniGame>();
        // slices in TimeBonus.CollectReward's order: 5 gems, 500K, 2M, 1 FST, 750K, 5M, 1M, 1 LST, 1.5M, 500K
        float[] weight = { 5, 20, 5, 5, 15, 2, 10, 5, 8, 25 };
        game._Rewards = new MiniGame_Reward[10];
        for (int i = 0; i < 10; i++)
        {
            game._Rewards[i] = Make("Reward" + i, wheel).AddComponent<MiniGame_Reward>();
            game._Rewards[i].Probability = weight[i];
        }
        // The wheel's chosen reward is passed to TimeBonus.CollectReward.
        game._OnRewardSelected.AddListener(tb.CollectReward);
        tb._Game = game;
        var ctl = wheel.AddComponent<MiniGame_Controller>();
        ctl._Game = game;
        // The controller starts a round when enabled; SpinBtn then calls ValidateRound.
        ctl._StartGameOnEnable = true;
        Btn("SpinBtn", wheel, ctl.ValidateRound);

        // RollingNumber writes into the same coin text that Lobby holds.
        m.AddComponent<RollingNumber>().coinsText = lobby.coinsText;

        // User info
        var u = m.AddComponent<UserInfo>();
        // Seven class sprites, VipClass0 to VipClass6.
        u.spriteObj = Sprs("VipClass", 7);
        // One ClassImg sits inside UserInfoBtn on the top bar, another inside the user info panel.
        u.userInfoClassImg1 = Img("ClassImg", Btn("UserInfoBtn", top, u.Btn_UserInfoOpen)).gameObject;
        u.userInfoPanel = Make("UserInfoPanel", ui, false);
        u.userName = Txt("UserName", u.userInfoPanel);
        u.vipPoint = Txt("VipPoint", u.userInfoPanel);
        u.coinVal = Txt("CoinVal", u.userInfoPanel);
        u.ticketVal = Txt("TicketVal", u.userInfoPanel);
        u.bonusVal = Txt("BonusVal", u.userInfoPanel);
        u.fstVal = Txt("FstVal", u.userInfoPanel);
        u.progVal = Txt("ProgVal", u.userInfoPanel);
        // The progress bar is registered as a fill, so `show` prints its fill even when full.
        u.progress = Img("Progress", u.userInfoPanel, "ProgressBar", true).gameObject;
        u.userInfoClassImg2 = Img("ClassImg", u.userInfoPanel).gameObject;
        // The Google login button starts hidden inside the hidden user info panel.
        u.googleLogin = Btn("GoogleLoginBtn", u.userInfoPanel, u.Btn_GoogleLogin, false);
        Btn("MoreBenefitBtn", u.userInfoPanel, u.Btn_MoreBenefitOpen);
        Btn("CloseBtn", u.userInfoPanel, u.Btn_UserInfoClose);
        u.vipBenefit = Make("VipBenefit", ui, false);
        Btn("BackBtn", u.vipBenefit, u.Btn_MoreBenefitBack);
        Btn("CloseBtn", u.vipBenefit, u.Btn_MoreBenefitClose);

        AddOption(m, ui);

        var ex = m.AddComponent<Exit>();
        // The lobby's own exit popup, separate from the ExitPanel under GlobalManager.
        ex.exitPanel = Make("ExitPopup", ui, false);
        Txt("Message", ex.exitPanel, "Do you want to quit?");
        Btn("YesBtn", ex.exitPanel, ex.Btn_ExitYes);
        Btn("NoBtn", ex.exitPanel, ex.Btn_ExitNo);

        var pr = m.AddComponent<Promotion>();
        pr.promotionPanel = Make("PromotionPanel", ui, false);
        Img("Image", pr.promotionPanel);
        Btn("BuyNowBtn", pr.promotionPanel, pr.Btn_BuyNow);
        Btn("CloseBtn", pr.promotionPanel, pr.Btn_Close);

        AddSound(m);
    }

    // ---- scene 2: one slot stage ----
    static void BuildStage()
    {
        Cam();
        var bg = Make("Background");
        // ChangeColor gets this background below, and `show` always prints a SpriteRenderer's
        // color.
        bg.AddComponent<SpriteRenderer>().color = Color.white;
        var m = Make("Managers");
        var ui = Make("Canvas");
        ui.AddComponent<Canvas>();
        // All stage managers share one Managers object, so Call searches them in the order added
        // here.
        var sg = m.AddComponent<Stage>();
        var bt = m.AddComponent<Bettings>();
        var bonus = m.AddComponent<BonusGame>();
        var ls = m.AddComponent<LuckySpins>();
        var ads = m.AddComponent<UnityAds>();
        var pt = m.AddComponent<PayTable>();

        // The slot and its reels
        var so = Make("Slot", ui);
        var slot = so.AddComponent<Slot>();
        sg.slot = slot;
        // Ten symbol sprites, Sym0 to Sym9, and fifteen reel cells, Cell0 to Cell14, directly
        // under Slot.
        slot.symbolSprites = Sprs("Sym", 10);
        slot.reelCells = new Image[15];
        for (int i = 0; i < 15; i++) slot.reelCells[i] = Img("Cell" + i, so);
        // The hidden coin image flies along a curve through four fixed local points, from (0,-200)
        // to (-450,420).
        var flight = Img("CoinFlight", so, "Coin", active: false).gameObject;
        var bz = flight.AddComponent<BezierCurveCreate>();
        bz.mStartPos = Make("FlightStart", so);
        bz.mStartPos.transform.localPosition = new Vector3(0, -200, 0);
        bz.mC1 = Make("FlightC1", so);
        bz.mC1.transform.localPosition = new Vector3(-250, 100, 0);
        bz.mC2 = Make("FlightC2", so);
        bz.mC2.transform.localPosition = new Vector3(-400, 300, 0);
        bz.mEndPos = Make("FlightEnd", so);
        bz.mEndPos.transform.localPosition = new Vector3(-450, 420, 0);
        slot.coinFlight = bz;

        // Texts and buttons
        var top = Make("Top", ui);
        sg.coinsText = Txt("CoinsTxt", top, "0");
        sg.gemText = Txt("GemTxt", top, "0");
        Btn("CoinShopBtn", top, () => sg.Btn_Shop("coin"));
        Btn("BackBtn", top, sg.Btn_BackToLobby);
        var panel = Make("Bottom", ui);
        sg.totalBetText = Txt("TotalBetTxt", panel, "0");
        sg.winText = Txt("WinTxt", panel, "0");
        sg.freeCountText = Txt("FreeCountTxt", panel);
        sg.spinBtn = Btn("SpinBtn", panel, slot.Btn_Spin);
        // AutoStop, Stop and Free start hidden; Stop and Free get no click handler here.
        sg.autoStopBtn = Btn("AutoStopBtn", panel, slot.Btn_AutoSpinStop, false);
        sg.stopBtn = Btn("StopBtn", panel, null, false);
        sg.freeBtn = Btn("FreeBtn", panel, null, false);
        sg.spinExtraBtn = Btn("SpinExtraBtn", panel, slot.Btn_AutoSpin);
        // GetComponent is needed because Btn returns the GameObject.
        sg.plusBtn = Btn("PlusBtn", panel, bt.Btn_PlusBet).GetComponent<Button>();
        sg.minusBtn = Btn("MinusBtn", panel, bt.Btn_MinusBet).GetComponent<Button>();
        sg.maxBtn = Btn("MaxBtn", panel, bt.Btn_MaxBet).GetComponent<Button>();
        Btn("PayTableBtn", panel, pt.Btn_PayTableOpen);
        foreach (var t in new[] { "LuckyTimeBtn", "FreeSpinsBtn" })
        {
            // Each of the two is an image whose sprite is named after the object. It is registered
            // as a fill and starts full, then gets a Button with a Count of "0" and an empty
            // TimeCount as children.
            var b = Img(t, panel, t, true);
            b.fillAmount = 1f;
            // The cast gives the conditional one delegate type, since two bare method groups have
            // none.
            b.gameObject.AddComponent<Button>().onClick.AddListener(t == "LuckyTimeBtn" ? (UnityAction)sg.Btn_LuckyTime : sg.Btn_FreeSpins);
            Txt("Count", b.gameObject, "0");
            Txt("TimeCount", b.gameObject);
        }

        // Effects; the particle ones hide themselves when their particles end (the flare plays as the stage opens)
        var fx = Make("Effects", ui);
        // Effects start hidden. Particle effects get a two-second ParticleSystem and a
        // Paticle_Destroy set only to deactivate them.
        GameObject Fx(string n, bool particles = false, bool active = false)
        {
            var e = Make(n, fx, active);
            if (particles) { e.AddComponent<ParticleSystem>().duration = 2f; e.AddComponent<Paticle_Destroy>().OnlyDeactivate = true; }
            return e;
        }
        sg.bigWin = Fx("BigWin");
        sg.megaWin = Fx("MegaWin");
        sg.freeSpinEffect = Fx("FreeSpinEffect");
        sg.fiveofakind = Fx("FiveOfAKind");
        sg.coinAni = Fx("CoinAni");
        sg.coinDrop = Fx("CoinDrop", true);
        sg.coinWithFlare = Fx("CoinWithFlare", true);
        // FlareParticle alone starts active.
        sg.flareParticle = Fx("FlareParticle", true, true);
        sg.luckyTimeEffect = Fx("LuckyTimeEffect");
        Txt("Text", sg.luckyTimeEffect);
        sg.luckySpinsEffect = Fx("LuckySpinsEffect");
        Txt("Text", sg.luckySpinsEffect);
        sg.winBg = Make("WinBg", ui, false);
        sg.backToLobby = Make("BackToLobbyPanel", ui, false);
        Btn("YesBtn", sg.backToLobby, sg.Btn_BackToLobby_Yes);
        Btn("NoBtn", sg.backToLobby, sg.Btn_BackToLobby_No);

        // The lucky spin panel is visible from the start with a fill bar.
        ls.luckySpinPanel = Make("LuckySpinPanel", ui);
        Img("ProgressBar", ls.luckySpinPanel, "LuckyBar", true);

        // Ads
        ads.refillPanel = Make("RefillPanel", ui, false);
        Btn("WatchBtn", ads.refillPanel, ads.Btn_WatchVideo);
        Btn("CloseBtn", ads.refillPanel, ads.Btn_RefillClose);
        ads.getCoinPanel = Make("GetCoinPanel", ui, false);
        Txt("CoinsTxt", ads.getCoinPanel);
        Btn("CloseBtn", ads.getCoinPanel, ads.Btn_GetCoinsClose);
        ads.adBtn = Btn("AdBtn", panel, ads.Btn_WatchVideo);
        // The ad button sits in the bottom panel with an Animator added.
        ads.adBtn.AddComponent<Animator>();
        ads.noAds = Make("NoAdsPanel", ui, false);
        Btn("CloseBtn", ads.noAds, ads.Btn_ConsumedAllAdsClose);

        // Bonus game: intro, 8 boxes, result
        bonus.bonusEffect = Make("BonusEffect", ui, false);
        bonus.bonusChoice = Make("BonusChoice", ui, false);
        for (int i = 0; i < 8; i++)
        {
            int k = i;
            // Fills the eight slots of bonus.boxies; each box's Pts text starts hidden and PickBox
            // gets its own index.
            bonus.boxies[i] = Btn("Box" + i, bonus.bonusChoice, () => bonus.PickBox(k));
            Txt("Pts", bonus.boxies[i], "", false);
        }
        bonus.bonusResult = Make("BonusResult", ui, false);
        // Four result texts, named LineBet, Bonus, Multiplier and Coin.
        foreach (var n in new[] { "LineBet", "Bonus", "Multiplier", "Coin" }) Txt(n, bonus.bonusResult);
        Btn("CloseBtn", bonus.bonusResult, bonus.Btn_Close);

        // Pay table
        pt.sprite = Sprs("PayTable", 5);
        pt.payTablePanel = Make("PayTablePanel", ui, false);
        // Five pay table pages, with the panel's Image showing the first.
        Make("Image", pt.payTablePanel).AddComponent<Image>().sprite = pt.sprite[0];
        Btn("PreBtn", pt.payTablePanel, pt.Btn_Pre);
        Btn("NextBtn", pt.payTablePanel, pt.Btn_Next);
        Btn("CloseBtn", pt.payTablePanel, pt.Btn_PayTableClose);

        AddOption(m, ui);
        m.AddComponent<RollingNumber2>();
        AddSound(m);
        // ChangeColor acts on the Background object made at the top.
        m.AddComponent<ChangeColor>().obj = bg;

        // ImageTest is a separate root object whose notice panel starts visible.
        var it = Make("ImageTest");
        var imgTest = it.AddComponent<ImageTest>();
        imgTest.obj = Make("ImagePanel", it);
        Img("Image", imgTest.obj, "Notice");
        Btn("CloseBtn", imgTest.obj, imgTest.Btn_Close);
    }
}
