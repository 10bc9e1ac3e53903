using System;
using UnityEngine;
using JALVANEX_Store;

/// <summary>
/// One thing the store sells, bought with in-game currency. It is sold a level at a time: each
/// entry of m_upgradeLevels is one purchase with its own cost and texts, and the number of levels
/// owned is kept in the player's profile. When a purchase completes, every IRRGStoreItemResponder
/// on this GameObject gives the player what was bought, then m_changedDelegate is raised.
/// </summary>
public class JALVANEXStoreItem : MonoBehaviour
{
    [Serializable]
    public class UpgradeInfo
    {
        public LocalizedString desc = new LocalizedString();
        public LocalizedString secondDesc = new LocalizedString();
        // In the item's currency; for a store product, the price in US cents.
        public int cost;
    }

    // Names the item in the profile and in analytics; the GameObject's name when left empty.
    public string m_key = string.Empty;
    public LocalizedString m_displayName = new LocalizedString();
    public string m_spriteName = string.Empty;
    public int m_currencyType = 0;
    public UpgradeInfo[] m_upgradeLevels = new UpgradeInfo[0];

    /// <summary>Raised when the item's price, ownership or count changes.</summary>
    public Action m_changedDelegate;

    public string Key
    {
        get { return string.IsNullOrEmpty(m_key) ? name : m_key; }
    }

    protected virtual void Awake()
    {
        // Another profile owns other things.
        JALVANEXPlayer.OnPlayerChanged += RaiseChanged;
    }

    protected virtual void OnDestroy()
    {
        JALVANEXPlayer.OnPlayerChanged -= RaiseChanged;
    }

    /// <summary>
    /// The texts and cost of the next level to buy, or of the last level once all are owned; null
    /// for an item without levels.
    /// </summary>
    public UpgradeInfo GetItemInfo()
    {
        if (m_upgradeLevels == null || m_upgradeLevels.Length == 0)
        {
            return null;
        }
        return m_upgradeLevels[Mathf.Min(OwnedLevels, m_upgradeLevels.Length - 1)];
    }

    public virtual string GetCostString()
    {
        return IsFullyOwned() ? string.Empty : GetCost().ToString();
    }

    public virtual int GetCurrencyType()
    {
        return m_currencyType;
    }

    /// <summary>
    /// True once every level is owned; an item without levels is a single purchase.
    /// </summary>
    public virtual bool IsFullyOwned()
    {
        return OwnedLevels >= Mathf.Max(1, m_upgradeLevels == null ? 0 : m_upgradeLevels.Length);
    }

    /// <summary>
    /// Pays the next level's cost and completes the purchase at once. False when it is owned
    /// already, or the player cannot pay.
    /// </summary>
    public virtual bool Buy()
    {
        if (IsFullyOwned())
        {
            return false;
        }

        if (JALVANEXCurrency.ms_currencies == null || Singleton<JALVANEXCurrency>.Instance == null || m_currencyType < 0 || m_currencyType >= JALVANEXCurrency.ms_currencies.Length)
        {
            Debug.LogError("Store item " + Key + ": currency " + m_currencyType + " is not set up");
            return false;
        }

        JALVANEXCurrency currency = Singleton<JALVANEXCurrency>.Instance;
        int cost = GetCost();
        if (currency.GetCurrencyAmount(m_currencyType) < cost)
        {
            Debug.Log("Store item " + Key + ": not enough " + currency.GetCurrencyName(m_currencyType), "IAP");
            return false;
        }

        int level = OwnedLevels;
        currency.AddCurrency(m_currencyType, -cost);
        JALVANEXAnalytics.LogBuyItem(Key, null, level, cost, m_currencyType);
        CompletePurchase();
        return true;
    }

    protected int GetCost()
    {
        UpgradeInfo info = GetItemInfo();
        return info != null ? info.cost : 0;
    }

    /// <summary>
    /// Records the purchase, lets the responders give what was bought, and tells the listeners.
    /// </summary>
    protected void CompletePurchase()
    {
        RecordPurchase();

        foreach (Component responder in GetComponents(typeof(IRRGStoreItemResponder)))
        {
            ((IRRGStoreItemResponder)responder).JALVANEXBuySuccess();
        }

        RaiseChanged();
    }

    /// <summary>
    /// Keeps the purchase in the profile; by default one more level owned.
    /// </summary>
    protected virtual void RecordPurchase()
    {
        OwnedLevels = OwnedLevels + 1;
    }

    protected int OwnedLevels
    {
        get { return GetSavedInt("levels"); }
        set { SetSavedInt("levels", value); }
    }

    protected int GetSavedInt(string what)
    {
        EvvolorNode data = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData;
        EvvolorNode node;
        // TryGetValue, because reading through the indexer would add the key.
        if (data == null || !data.TryGetValue("store_" + Key + "_" + what, out node))
        {
            return 0;
        }
        return node.AsInt();
    }

    protected void SetSavedInt(string what, int value)
    {
        EvvolorNode data = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData;
        if (data == null)
        {
            Debug.LogError("Store item " + Key + ": no player profile to keep the purchase in");
            return;
        }
        data["store_" + Key + "_" + what].SetValue(value);
        AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
    }

    protected void RaiseChanged()
    {
        if (m_changedDelegate != null)
        {
            m_changedDelegate();
        }
    }
}
