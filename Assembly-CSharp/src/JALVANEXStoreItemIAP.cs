using System.Collections.Generic;

/// <summary>
/// A store item sold for real money through the phone's store, as the product m_productId (the
/// item's key when left empty). Buy only asks the store; the purchase completes later, when the
/// store reports it paid through JALVANEXStoreKitManager's events. A consumable product can be
/// bought again and again; any other is owned once bought, or when the store says the player owns
/// it.
/// </summary>
public class JALVANEXStoreItemIAP : JALVANEXStoreItem
{
    public string m_productId = string.Empty;
    public bool m_bConsumable = false;

    // The store's listing of the product (its price in the player's currency), once known.
    private StoreKitProduct m_product;
    private bool m_bPurchasePending = false;

    internal string ProductId
    {
        get { return string.IsNullOrEmpty(m_productId) ? Key : m_productId; }
    }

    protected override void Awake()
    {
        base.Awake();
        JALVANEXStoreKitManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        JALVANEXStoreKitManager.purchaseFailedEvent += OnPurchaseEnded;
        JALVANEXStoreKitManager.purchaseCancelledEvent += OnPurchaseEnded;
    }

    protected override void OnDestroy()
    {
        JALVANEXStoreKitManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        JALVANEXStoreKitManager.purchaseFailedEvent -= OnPurchaseEnded;
        JALVANEXStoreKitManager.purchaseCancelledEvent -= OnPurchaseEnded;
        base.OnDestroy();
    }

    /// <summary>
    /// The registry hands over the store's listing of this product.
    /// </summary>
    internal void SetProductListing(StoreKitProduct product)
    {
        m_product = product;
        RaiseChanged();
    }

    public override string GetCostString()
    {
        return (m_product == null || IsFullyOwned()) ? string.Empty : m_product.formattedPrice;
    }

    /// <summary>Real money, as the analytics count it.</summary>
    public override int GetCurrencyType()
    {
        return -1;
    }

    public override bool IsFullyOwned()
    {
        if (m_bConsumable)
        {
            return false;
        }
        return base.IsFullyOwned() || (JALVANEXMetroBridge._OwnsProduct != null && JALVANEXMetroBridge._OwnsProduct(ProductId));
    }

    /// <summary>
    /// Asks the phone's store to sell the product, and returns false: the purchase is not complete
    /// until the store reports it. Without a store the request is reported failed.
    /// </summary>
    public override bool Buy()
    {
        if (IsFullyOwned())
        {
            return false;
        }

        if (JALVANEXMetroBridge._BuyProduct == null)
        {
            Debug.LogWarning("Store item " + Key + ": no store to buy " + ProductId + " from", "IAP");
            if (JALVANEXMetroBridge.OnProductPurchaseFailed != null)
            {
                JALVANEXMetroBridge.OnProductPurchaseFailed("nostore");
            }
            return false;
        }

        m_bPurchasePending = true;
        try
        {
            JALVANEXMetroBridge._BuyProduct(ProductId);
        }
        catch (System.Exception e)
        {
            // The store did not take the request (a product it does not know, say).
            Debug.LogError("Store item " + Key + ": could not buy " + ProductId + ": " + e.Message);
            if (m_bPurchasePending && JALVANEXMetroBridge.OnProductPurchaseFailed != null)
            {
                JALVANEXMetroBridge.OnProductPurchaseFailed("failed: " + e.Message);
            }
            m_bPurchasePending = false;
        }
        return false;
    }

    protected override void RecordPurchase()
    {
        // A consumable product leaves nothing to keep: what it gave is the responders' business.
        if (!m_bConsumable)
        {
            base.RecordPurchase();
        }
    }

    private void OnPurchaseSucceeded(string sku, JALVANEXStoreKit.ReceiptBase receipt, bool bSuspicious)
    {
        if (!m_bPurchasePending || sku != ProductId)
        {
            return;
        }
        m_bPurchasePending = false;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["sku"] = sku;
        JALVANEXAnalytics.OnBoughtIAP(sku);
        JALVANEXAnalytics.LogBuyItem(Key, data, OwnedLevels, GetCost(), GetCurrencyType(), bSuspicious);

        CompletePurchase();
    }

    private void OnPurchaseEnded(string reason)
    {
        if (m_bPurchasePending)
        {
            m_bPurchasePending = false;
            Debug.Log("Store item " + Key + ": purchase of " + ProductId + " ended: " + reason, "IAP");
        }
    }
}
