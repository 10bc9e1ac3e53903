/*
 * Wires the platform bridge's product and purchase callbacks to static events once, in the static
 * constructor. Each report is then forwarded to whichever handlers are subscribed.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Turns what the phone's store reports into the store events the game listens to.
/// </summary>
public class JALVANEXStoreKitManager : AutoCreatedSingleton<JALVANEXStoreKitManager>
{
    public static event Action<List<StoreKitProduct>> productListReceivedEvent;
    public static event Action<string> productListRequestFailedEvent;
    public static event Action<string, JALVANEXStoreKit.ReceiptBase, bool> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<string> purchaseCancelledEvent;

    static JALVANEXStoreKitManager()
    {
        JALVANEXMetroBridge._OnReceiveProducts = receiveProductList;
        JALVANEXMetroBridge.OnProductPurchaseComplete = purchaseSucceeded;
        JALVANEXMetroBridge.OnProductPurchaseFailed = purchaseFailed;
    }

    private static void receiveProductList(object products)
    {
        if (productListReceivedEvent != null)
        {
            // The product list arrives as an object; anything that is not a List<StoreKitProduct>
            // reaches the handlers as null.
            productListReceivedEvent(products as List<StoreKitProduct>);
        }
    }

    public void receiveProductListFailed(string error)
    {
        Debug.LogWarning("Product list failed: " + error);
        if (productListRequestFailedEvent != null)
        {
            productListRequestFailedEvent(error);
        }
    }

    private static void purchaseSucceeded(string sku)
    {
        if (purchaseSucceededEvent != null)
        {
            // The receipt carries only the product id.
            purchaseSucceededEvent(sku, new JALVANEXStoreKit.ReceiptBase { productId = sku }, false);
        }
    }

    /// <summary>The phone reports a cancelled purchase as "cancelled" and any other failure with its reason.</summary>
    private static void purchaseFailed(string reason)
    {
        // The event field is read once into a local, so the null check and the call see the same
        // handlers. Any reason other than exactly "cancelled" goes to purchaseFailedEvent.
        Action<string> handlers = reason == "cancelled" ? purchaseCancelledEvent : purchaseFailedEvent;
        if (handlers != null)
        {
            handlers(reason);
        }
    }
}
