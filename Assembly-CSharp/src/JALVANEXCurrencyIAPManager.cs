using System.Collections.Generic;

/// <summary>
/// The real-money packs that grant soft currency.
/// </summary>
public class JALVANEXCurrencyIAPManager : AutoCreatedSingleton<JALVANEXCurrencyIAPManager>
{
    public class IAPInfo
    {
        public string id = string.Empty;
        public string price = string.Empty;
        public string salePrice = string.Empty;
        public string internalUSDPrice = string.Empty;
        public int currencyType;
        public int currencyValue;
    }

    // The A/B settings hold one entry a pack under this category ("IAP.<name>").
    private const string kIAPCategory = "IAP";

    private readonly List<IAPInfo> m_iapList = new List<IAPInfo>();
    private bool m_bStarted = false;

    /// <summary>
    /// Builds the list of packs from the A/B settings (keys id, price, salePrice,
    /// internalUSDPrice, currencyType, currencyValue), again each time new settings arrive, and
    /// from then on credits the currency of each pack the store reports bought.
    /// </summary>
    public void InitIAPList()
    {
        if (m_bStarted)
        {
            return;
        }
        m_bStarted = true;

        JALVANEXStoreKitManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        // Called at once when the settings are already there.
        AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData(BuildIAPList);
    }

    private void BuildIAPList()
    {
        m_iapList.Clear();
        foreach (Dictionary<string, string> entry in AutoCreatedSingleton<RRGABTestManager>.Instance.GetAllInCategory(kIAPCategory))
        {
            IAPInfo info = new IAPInfo();
            RRGABTestManager.TryGetStringValue(entry, "id", ref info.id);
            RRGABTestManager.TryGetStringValue(entry, "price", ref info.price);
            RRGABTestManager.TryGetStringValue(entry, "salePrice", ref info.salePrice);
            RRGABTestManager.TryGetStringValue(entry, "internalUSDPrice", ref info.internalUSDPrice);
            RRGABTestManager.TryGetIntValue(entry, "currencyType", ref info.currencyType);
            RRGABTestManager.TryGetIntValue(entry, "currencyValue", ref info.currencyValue);

            if (string.IsNullOrEmpty(info.id))
            {
                Debug.LogError("Currency pack without an id in the A/B settings");
                continue;
            }
            m_iapList.Add(info);
        }
    }

    private void OnPurchaseSucceeded(string sku, JALVANEXStoreKit.ReceiptBase receipt, bool bSuspicious)
    {
        IAPInfo info = m_iapList.Find(i => i.id == sku);
        if (info == null)
        {
            // Not a currency pack.
            return;
        }

        if (!Singleton<JALVANEXCurrency>.Exists() || JALVANEXCurrency.ms_currencies == null)
        {
            Debug.LogError("Currency pack " + sku + " bought before the currencies were set up");
            return;
        }
        Singleton<JALVANEXCurrency>.Instance.AddCurrency(info.currencyType, info.currencyValue);
        JALVANEXAnalytics.LogBuyCurrency("Store.BoughtCurrency", new Dictionary<string, string>(), info, bSuspicious);
    }
}
