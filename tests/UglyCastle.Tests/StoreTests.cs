/*
 * Subscribes to JALVANEXStoreKitManager's static events and records each one as a line in
 * m_events, then calls the bridge's store delegates directly: loading the listing, checking
 * ownership and buying. CurrentApp answers from products.txt or its own listing and treats a
 * purchase as paid only after MarkBoughtForTest. Pump runs the queued work until the answer
 * reaches the events. Dispose removes the handlers and resets the store because both are static
 * and would otherwise pile up across tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Windows.ApplicationModel.Store;
using Xunit;

public class StoreTests : PluginTest
{
    private readonly List<string> m_events = new List<string>();

    public StoreTests()
    {
        CurrentApp.ResetForTest();
        JALVANEXStoreKitManager.productListReceivedEvent += OnProducts;
        JALVANEXStoreKitManager.productListRequestFailedEvent += OnListFailed;
        JALVANEXStoreKitManager.purchaseSucceededEvent += OnBought;
        JALVANEXStoreKitManager.purchaseFailedEvent += OnFailed;
        JALVANEXStoreKitManager.purchaseCancelledEvent += OnCancelled;
    }

    public override void Dispose()
    {
        JALVANEXStoreKitManager.productListReceivedEvent -= OnProducts;
        JALVANEXStoreKitManager.productListRequestFailedEvent -= OnListFailed;
        JALVANEXStoreKitManager.purchaseSucceededEvent -= OnBought;
        JALVANEXStoreKitManager.purchaseFailedEvent -= OnFailed;
        JALVANEXStoreKitManager.purchaseCancelledEvent -= OnCancelled;
        CurrentApp.ResetForTest();
        base.Dispose();
    }

    /// <summary>
    /// All products go into one line as id/title/price, in listing order.
    /// </summary>
    private void OnProducts(List<StoreKitProduct> products) => m_events.Add("products " + string.Join(", ", products.Select(p => p.productIdentifier + "/" + p.title + "/" + p.formattedPrice)));

    private void OnListFailed(string error) => m_events.Add("list failed " + error);

    private void OnBought(string sku, JALVANEXStoreKit.ReceiptBase receipt, bool suspicious) => m_events.Add("bought " + receipt.productId + (suspicious ? " suspicious" : ""));

    private void OnFailed(string reason) => m_events.Add("failed " + reason);

    private void OnCancelled(string reason) => m_events.Add("cancelled " + reason);

    [Fact]
    public void LoadsTheStoreListingIntoTheProductListEvent()
    {
        JALVANEXMetroBridge._LoadProductInfo(null);
        Pump();
        // The expected event lists five products in one line.
        Assert.Equal(new[] { "products uc.noads/Remove Ads/$1.99, uc.lives/Refill Lives/$0.99, uc.skulls.small/Bag of Skulls/$0.99, uc.skulls.large/Chest of Skulls/$4.99, uc.unblock/Clear the Way/$0.99" }, m_events);
    }

    [Fact]
    public void AListingThatCannotBeLoadedIsReportedAsAFailedRequest()
    {
        Directory.CreateDirectory(DataPath);
        // A line with only an id and a type cannot be read, so the request reports a failure
        // naming products.txt and the line, and no product list is sent.
        File.WriteAllText(Path.Combine(DataPath, "products.txt"), "uc.noads;Durable");
        JALVANEXMetroBridge._LoadProductInfo(null);
        Pump();
        Assert.StartsWith("list failed error A products.txt line", Assert.Single(m_events));
    }

    [Fact]
    public void OwnsOnlyAListedProductMarkedBought()
    {
        // Ownership needs both a listed product and a bought mark. An id outside the listing is
        // not owned.
        Assert.False(JALVANEXMetroBridge._OwnsProduct("uc.noads"));
        CurrentApp.MarkBoughtForTest("uc.noads");
        Assert.True(JALVANEXMetroBridge._OwnsProduct("uc.noads"));
        Assert.False(JALVANEXMetroBridge._OwnsProduct("uc.unknown"));
    }

    [Fact]
    public void AnUnpaidPurchaseIsReportedFailed()
    {
        // Nothing marks uc.noads bought, so the purchase ends in the failed event with reason
        // "failed" and ownership stays unchanged.
        JALVANEXMetroBridge._BuyProduct("uc.noads");
        Pump();
        Assert.Equal(new[] { "failed failed" }, m_events);
        Assert.False(JALVANEXMetroBridge._OwnsProduct("uc.noads"));
    }

    [Fact]
    public void APaidConsumableIsGrantedOnceAndFulfilled()
    {
        JALVANEXMetroBridge._BuyProduct("uc.lives");
        // The dispatcher pump opens the purchase, and marking it bought afterwards pays for it
        // while it is open. The next Pump delivers a single success.
        Dispatcher.Pump();
        CurrentApp.MarkBoughtForTest("uc.lives");
        Pump();
        Assert.Equal(new[] { "bought uc.lives" }, m_events);
        // Once a consumable is granted it is fulfilled, so it no longer reads as owned.
        Assert.False(JALVANEXMetroBridge._OwnsProduct("uc.lives"));
    }

    [Fact]
    public void AnOwnedConsumableIsGrantedAgainAndFulfilled()
    {
        // A consumable already marked bought is granted on the next purchase and then fulfilled,
        // which clears the mark.
        CurrentApp.MarkBoughtForTest("uc.skulls.small");
        JALVANEXMetroBridge._BuyProduct("uc.skulls.small");
        Pump();
        Assert.Equal(new[] { "bought uc.skulls.small" }, m_events);
        Assert.False(JALVANEXMetroBridge._OwnsProduct("uc.skulls.small"));
    }

    [Fact]
    public void AnOwnedDurableIsRefusedAsAlreadyOwned()
    {
        // A durable that is already owned is refused with reason alreadyowned and stays owned.
        CurrentApp.MarkBoughtForTest("uc.noads");
        JALVANEXMetroBridge._BuyProduct("uc.noads");
        Pump();
        Assert.Equal(new[] { "failed alreadyowned" }, m_events);
        Assert.True(JALVANEXMetroBridge._OwnsProduct("uc.noads"));
    }
}
