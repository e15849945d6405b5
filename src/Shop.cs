/*
 * Sells goods through Unity IAP and credits them to GlobalManager's statics. The static shop_list
 * drives both the store configuration and the eight item slots of the shop panel. A tab click
 * picks up to eight goods by id prefix, and Btn_Buy(i) buys the i-th of those. A purchase needs a
 * store controller that knows the product. When there is none, the id is kept as pending and the
 * store is initialized again, and OnInitialized then buys it. ProcessPurchase grants the goods,
 * saves locally, refreshes the coin texts of the stage or lobby and shows the result panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// <summary>
/// The in-app shop on the persistent "ShopManager" object: the goods list from the server, the
/// shop and result panels, and the purchases through Unity IAP.
/// </summary>
public class Shop : MonoBehaviour, IStoreListener {
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened Shop.
    /// </summary>
    public static Shop shop;

    public static Dictionary<int, int> vip_bonus = new Dictionary<int, int> ();       // VIP level - 1 -> coin multiplier
    public static Dictionary<int, int> vip_bonus_list = new Dictionary<int, int> ();  // VIP level - 1 -> points of that level
    public static Dictionary<string, string[]> shop_list = new Dictionary<string, string[]> (); // goods -> qnt, qnt_bns, pnt, pnt_bns, gem

    public GameObject shopPanel;
    public GameObject resultPanel;

    /// <summary>
    /// Set from outside, and either may be null; ReloadCredits checks both.
    /// </summary>
    [HideInInspector] public GameObject stage;
    [HideInInspector] public GameObject lobby;

    private IStoreController storeController;

    /// <summary>
    /// Ids of the current tab in slot order: entry i belongs to Item i.
    /// </summary>
    private List<string> itemIds = new List<string> ();   // goods shown in Item0..Item7
    /// <summary>
    /// Empty means no purchase waits for initialization.
    /// </summary>
    private string pendingProductId = string.Empty;

    void Awake () {
        shop = this;
        DontDestroyOnLoad (gameObject);
    }

    /// <summary>
    /// LoadingManager calls this before the shop list arrives, so the store may know no products
    /// yet; BuyProductID starts it again with every product known by then.
    /// </summary>
    public void InitializePurchasing () {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

        // Every goods id is registered as consumable.
        foreach (string id in shop_list.Keys) {
            builder.AddProduct (id, ProductType.Consumable);
        }
        // The promotion id and the pending id are added only when not already registered above, so
        // no id is added twice.
        if (!string.IsNullOrEmpty (GlobalManager.prmt_id) && !shop_list.ContainsKey (GlobalManager.prmt_id)) {
            builder.AddProduct (GlobalManager.prmt_id, ProductType.Consumable);
        }
        if (pendingProductId != string.Empty && !shop_list.ContainsKey (pendingProductId) && pendingProductId != GlobalManager.prmt_id) {
            builder.AddProduct (pendingProductId, ProductType.Consumable);
        }

        UnityPurchasing.Initialize (this, builder);
    }

    public void Btn_GetShopList (string section) {
        if (!shopPanel.activeSelf) {
            shopPanel.SetActive (true);
        }
        // The title shows the raw section word, e.g. "coin".
        shopPanel.transform.FindChild ("Title").GetComponent<Text> ().text = section;

        itemIds.Clear ();
        foreach (KeyValuePair<string, string[]> goods in shop_list) {
            // Only keys with the section and an underscore count: "coin_100" is in "coin",
            // "coins_100" is not. At most eight are kept, in the dictionary's enumeration order.
            if (goods.Key.StartsWith (section + "_") && itemIds.Count < 8) {
                itemIds.Add (goods.Key);
            }
        }

        for (int i = 0; i < 8; i++) {
            GameObject item = shopPanel.transform.FindChild ("Item" + i).gameObject;
            // Slots beyond the number of goods are hidden.
            if (i < itemIds.Count) {
                if (!item.activeSelf) {
                    item.SetActive (true);
                }
                item.transform.FindChild ("Txt").GetComponent<Text> ().text = ItemText (itemIds [i], shop_list [itemIds [i]]);
            } else if (item.activeSelf) {
                item.SetActive (false);
            }
        }
    }

    // e.g. "1,000,000 +100,000 / VIP +100", "Lucky Time 3 / VIP +100", "Gem 20 / VIP +100".
    string ItemText (string id, string[] v) {
        List<string> parts = new List<string> ();
        if (Convert.ToInt64 (v [0]) > 0) {
            string qnt = GlobalManager.gm.makecurrency (v [0]);
            // ticket_lst is tested first because those ids also start with ticket_ and would
            // otherwise be labelled free spins.
            if (id.StartsWith ("ticket_lst")) {
                qnt = "Lucky Time " + qnt;
            } else if (id.StartsWith ("ticket_")) {
                qnt = "Free Spins " + qnt;
            }
            if (Convert.ToInt64 (v [1]) > 0) {
                qnt += " +" + GlobalManager.gm.makecurrency (v [1]);
            }
            parts.Add (qnt);
        }
        // The gem column gets its own part, whatever the id prefix.
        if (Convert.ToInt64 (v [4]) > 0) {
            parts.Add ("Gem " + GlobalManager.gm.makecurrency (v [4]));
        }
        // VIP points shown are pnt plus pnt_bns; the label is empty if every column is 0.
        long pnt = Convert.ToInt64 (v [2]) + Convert.ToInt64 (v [3]);
        if (pnt > 0) {
            parts.Add ("VIP +" + GlobalManager.gm.makecurrency (pnt.ToString ()));
        }
        return string.Join (" / ", parts.ToArray ());
    }

    public void Btn_Buy (int idx) {
        // Out-of-range indexes do nothing.
        if (idx >= 0 && idx < itemIds.Count) {
            BuyProductID (itemIds [idx]);
        }
    }

    public void BuyProductID (string productId) {
        if (storeController != null && storeController.products.WithID (productId) != null) {
            Purchase (productId);
        } else {
            // OnInitialized buys it once the store knows it.
            pendingProductId = productId;
            InitializePurchasing ();
        }
    }

    void Purchase (string productId) {
        Product product = storeController.products.WithID (productId);
        // A product the store knows but marks unavailable ends in the failure message, not a
        // purchase.
        if (product != null && product.availableToPurchase) {
            Debug.Log ("Purchasing product: " + productId);
            storeController.InitiatePurchase (product);
        } else {
            ShowResult ("Purchase failed: product not available.");
        }
    }

    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        storeController = controller;

        if (pendingProductId != string.Empty) {
            // The pending id is cleared before buying, so a later initialization does not buy it
            // again.
            string id = pendingProductId;
            pendingProductId = string.Empty;
            Purchase (id);
        }
    }

    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e) {
        string id = e.purchasedProduct.definition.id;

        // An unknown id is only logged, but the save, refresh and result message still follow.
        if (shop_list.ContainsKey (id)) {
            GrantGoods (id, shop_list [id]);
        } else {
            Debug.Log ("Unknown goods: " + id);
        }
        if (id == GlobalManager.prmt_id) {
            GlobalManager.prmt_buy = 1;
        }

        // Saving happens before Complete is returned, which tells Unity IAP the consumable is
        // finished.
        GlobalManager.gm.localSave (true);
        ReloadCredits ();
        ShowResult ("Purchase complete.");
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason reason) {
        Debug.Log ("Purchase failed: " + product.definition.id + " " + reason);
        ShowResult ("Purchase failed: " + reason);
    }

    /// <summary>
    /// qnt + qnt_bns go to what the goods id names: "ticket_lst_..." lucky time tickets,
    /// "ticket_..." free spin tickets, "gem_..." gems, anything else coins. Every goods also
    /// adds pnt + pnt_bns VIP points and its gem column.
    /// </summary>
    void GrantGoods (string id, string[] v) {
        // Quantity and bonus are summed: "1000000" and "100000" on a coin id add 1100000 credits.
        ulong qnt = Convert.ToUInt64 (v [0]) + Convert.ToUInt64 (v [1]);

        // The prefix order matters for the same reason as in ItemText: ticket_lst before ticket_.
        if (id.StartsWith ("ticket_lst")) {
            GlobalManager.lst += (int) qnt;
        } else if (id.StartsWith ("ticket_")) {
            GlobalManager.fst += (int) qnt;
        } else if (id.StartsWith ("gem_")) {
            GlobalManager.gem += (int) qnt;
        } else {
            GlobalManager.credit += qnt;
        }

        GlobalManager.vip += Convert.ToInt32 (v [2]) + Convert.ToInt32 (v [3]);
        // Added for every goods, so a gem_ id gets both its quantity and this column.
        GlobalManager.gem += Convert.ToInt32 (v [4]);
    }

    void ReloadCredits () {
        if (stage != null) {
            stage.GetComponent<Stage> ().ReloadCredits ();
        }
        if (lobby != null) {
            lobby.GetComponent<Lobby> ().ReloadCredits ();
        }
    }

    void ShowResult (string msg) {
        if (!resultPanel.activeSelf) {
            resultPanel.SetActive (true);
        }
        // The message goes into the Descryption child that Scenes creates under the result panel.
        resultPanel.transform.FindChild ("Descryption").GetComponent<Text> ().text = msg;
    }

    public void Btn_ShopClose () {
        if (shopPanel.activeSelf) {
            shopPanel.SetActive (false);
        }
    }

    public void Btn_ResultClose () {
        if (resultPanel.activeSelf) {
            resultPanel.SetActive (false);
        }
    }
}
