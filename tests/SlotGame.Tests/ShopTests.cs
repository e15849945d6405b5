/*
 * Drives the shop from the lobby through button commands. It opens the coin and ticket sections,
 * makes a buy that the purchasing layer declines and a buy that UnityPurchasing.PayNextPurchase
 * lets through, and closes the shop by button and by Escape. The assertions read UI text and panel
 * activity by path, and they compare GlobalManager's fields with the server's user record.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop from the lobby: the shop's sections, an unpaid and a paid buy, closing.
public class ShopTests
{
    [Fact]
    public void ShopOpensOnItsSectionAndAnUnpaidBuyGrantsNothing()
    {
        Play.Lobby();
        Play.Do("Managers Btn_Shop coin");
        Assert.Equal("coin", Play.Text("ShopPanel/Title"));
        Assert.Equal("5,000,000 +500,000 / VIP +550", Play.Text("ShopPanel/Item1/Txt"));
        // In both sections Item3 is shown and Item4 is not, so the item list ends after Item3.
        Assert.True(Play.Active("ShopPanel/Item3") && !Play.Active("ShopPanel/Item4"));
        Play.Do("Managers Btn_Shop ticket");
        Assert.Equal("ticket", Play.Text("ShopPanel/Title"));
        Assert.Equal("Lucky Time 3 / VIP +100", Play.Text("ShopPanel/Item0/Txt"));
        Assert.True(Play.Active("ShopPanel/Item3") && !Play.Active("ShopPanel/Item4"));
        // No PayNextPurchase call comes before this buy, so the purchase is declined and the
        // result panel reports PaymentDeclined.
        Play.Do("ShopManager Btn_Buy 0");
        Assert.Equal("Purchase failed: PaymentDeclined", Play.Text("Result/Descryption"));
        Play.Do("ShopManager Btn_ResultClose");
        // The short wait lets the result panel finish closing before its activity is checked.
        Play.Wait(0.1f);
        // lst is still 3 both locally and on the server, so the declined buy granted no tickets.
        Assert.True(GlobalManager.lst == 3 && Play.User.lst == 3 && !Play.Active("ShopManager/Result"));
        Play.Do("ShopManager Btn_ShopClose");
        Assert.False(Play.Active("ShopPanel"));
    }

    [Fact]
    public void PaidBuyGrantsTheGoodsAndTheServerStoresThem()
    {
        Play.Lobby();
        Play.Do("Managers Btn_Shop coin");
        ulong credit = GlobalManager.credit;
        // This arms the purchasing layer so that the next buy is paid.
        UnityPurchasing.PayNextPurchase();
        Play.Do("ShopManager Btn_Buy 0");
        Assert.Equal("Purchase complete.", Play.Text("Result/Descryption"));
        // The first coin item adds 1,000,000 credits and sets vip to 100, and the top bar shows
        // the new total at once.
        Assert.Equal(credit + 1000000, GlobalManager.credit);
        Assert.Equal(100, GlobalManager.vip);
        Assert.Equal(Steps.Money(credit + 1000000), Play.Text("Top/CoinsTxt"));
        // The server copy is updated later than the local one, so it is polled.
        Play.Until(() => Play.User.coin == credit + 1000000);
    }

    [Fact]
    public void EscapeClosesTheShop()
    {
        Play.Lobby();
        Play.Do("Managers Btn_Shop coin");
        Play.Do("key Escape");
        Play.Wait(0.05f);
        // One Escape must close the shop without falling through to the exit panel.
        Assert.False(Play.Active("ShopPanel") || Play.Active("ExitPanel"));
    }
}
