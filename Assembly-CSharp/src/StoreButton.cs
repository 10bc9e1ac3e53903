/*
 * Binds a button to one store item and shows its name, descriptions, cost, currency icon,
 * consumable count and owned marker, refreshing whenever the item's change delegate fires. A
 * debounced click buys the item and sets the shared IsProcessing flag. For in-app purchases, the
 * store kit events clear that flag and notify the receiver; other items finish as soon as Buy
 * returns. Enabling and disabling report the upsell to analytics, with a failure if nothing was
 * bought meanwhile.
 */
using UnityEngine;


public class StoreButton : MonoBehaviour {
    public JALVANEXStoreItem m_storeItem;
    public UILabel m_title;
    public UILabel m_desc;
    public UILabel m_secondDesc;
    public UILabel m_cost;
    public UILabel m_itemCount;
    public UISprite m_currencyType;
    public UISprite m_itemSprite;
    public UISprite m_isPurchasedSprite;

    public GameObject m_onCompleteReceiver;
    public string m_onCompleteMethod;

    public bool m_bNoProcessingPanel = false;

    /// <summary>
    /// Starting at float.MinValue makes the gap on the first click huge, so that click always
    /// passes the debounce check.
    /// </summary>
    private float m_lastPressTime = float.MinValue;
    public float debounceTime = 0.15f;

    /// <summary>
    /// Set only at the end of Start, so the OnEnable that Unity runs before Start sends no
    /// analytics.
    /// </summary>
    public bool m_bStarted = false;

    /// <summary>
    /// Cleared on each enable and set only by the success handler; OnDisable reports a failed
    /// upsell when it is still false.
    /// </summary>
    public bool m_bBought = false;

    public virtual void Start() {
        ChangeStoreItem(m_storeItem);
        UpdateButton();

        m_bStarted = true;
    }

    void OnEnable() {
        if (m_bStarted) {
            m_bBought = false;

            JALVANEXAnalytics.OnUpsell(m_storeItem.Key);
        }
    }

    void OnDisable() {
        if (m_bStarted && !m_bBought) {
            JALVANEXAnalytics.OnUpsellResult(m_storeItem.Key, false);
        }
    }

    /// <summary>
    /// The old item's handler is removed first so that it no longer refreshes this button. Passing
    /// the same item removes and re-adds its handler, leaving one subscription. A null item unhooks
    /// it and leaves the labels unchanged.
    /// </summary>
    public void ChangeStoreItem(JALVANEXStoreItem item) {
        if (m_storeItem != null) {
            m_storeItem.m_changedDelegate -= UpdateButton;
        }

        m_storeItem = item;
        if (m_storeItem != null) {
            m_storeItem.m_changedDelegate += UpdateButton;
        }

        UpdateButton();
    }

    public virtual void UpdateButton() {
        if (m_storeItem != null) {
            JALVANEXStoreItem.UpgradeInfo itemInfo = m_storeItem.GetItemInfo();

            if (m_title != null) {
                m_title.text = m_storeItem.m_displayName;
            }

            if (m_desc != null && itemInfo != null) {
                m_desc.text = itemInfo.desc;
            }

            if (m_secondDesc != null && itemInfo != null) {
                m_secondDesc.text = itemInfo.secondDesc;
            }

            if (m_cost != null) {
                m_cost.text = m_storeItem.GetCostString();
            }

            // An empty sprite name keeps whatever sprite the scene already assigned.
            if (m_itemSprite != null && m_storeItem.m_spriteName != string.Empty) {
                m_itemSprite.spriteName = m_storeItem.m_spriteName;
            }

            if (m_currencyType != null) {
                m_currencyType.spriteName = JALVANEXCurrency.Instance.GetCurrencyName(m_storeItem.GetCurrencyType());

                // Resizes the sprite to the newly chosen currency icon.
                m_currencyType.MakePixelPerfect();
            }

            if (m_itemCount != null && m_storeItem is JALVANEXStoreItemConsumable) {
                m_itemCount.text = (m_storeItem as JALVANEXStoreItemConsumable).GetConsumableCount().ToString();
            }

            if (m_isPurchasedSprite != null) {
                m_isPurchasedSprite.gameObject.SetVisible(m_storeItem.IsFullyOwned());
            }
        }
    }

    protected virtual void OnClick() {
        // Uses real time, so time scale has no effect. With 0.15, a press 0.1 s after the last one
        // is ignored.
        if (Time.realtimeSinceStartup - m_lastPressTime < debounceTime) {
            return;
        }
        m_lastPressTime = Time.realtimeSinceStartup;

        // Clicks on fully owned items do nothing.
        if (m_storeItem != null && !m_storeItem.IsFullyOwned()) {
            JALVANEXStoreItemIAP iapitem = m_storeItem as JALVANEXStoreItemIAP;
            if (iapitem != null) {
                // Subscribed on each click and removed together in PurchaseActionDone when any of
                // the three events arrives.
                JALVANEXStoreKitManager.purchaseCancelledEvent += PurchaseActionDone;
                JALVANEXStoreKitManager.purchaseFailedEvent += PurchaseActionDone;
                JALVANEXStoreKitManager.purchaseSucceededEvent += PurchaseActionSuccess;
            }

            ViewModel.Instance.Context.IsProcessing = true;

            // For in-app items, Buy's result is ignored here; completion comes through
            // PurchaseActionSuccess instead.
            if (m_storeItem.Buy() && !iapitem) {
                CallOnComplete();
            }

            // An in-game purchase is over once Buy returns, bought or refused; no store event
            // will clear the flag.
            if (!iapitem) {
                ViewModel.Instance.Context.IsProcessing = false;
            }
        }
    }

    protected void PurchaseActionDone(string obj) {
        JALVANEXStoreKitManager.purchaseCancelledEvent -= PurchaseActionDone;
        JALVANEXStoreKitManager.purchaseFailedEvent -= PurchaseActionDone;
        JALVANEXStoreKitManager.purchaseSucceededEvent -= PurchaseActionSuccess;

        ViewModel.Instance.Context.IsProcessing = false;
    }

    /// <summary>
    /// Marks the item bought before unhooking, so a later OnDisable does not also report a failure.
    /// </summary>
    protected void PurchaseActionSuccess(string obj, JALVANEXStoreKit.ReceiptBase arg, bool bSuspcious) {
        m_bBought = true;

        JALVANEXAnalytics.OnUpsellResult(m_storeItem.Key, true);

        PurchaseActionDone(obj);
        
        CallOnComplete();
    }

    protected void CallOnComplete() {
        // Notifies only an active receiver that has a non-empty method name; otherwise the method
        // just refreshes the button.
        if (m_onCompleteReceiver != null && m_onCompleteReceiver.activeInHierarchy && m_onCompleteMethod != null && m_onCompleteMethod != string.Empty) {
            m_onCompleteReceiver.SendMessage(m_onCompleteMethod);
        }

        // Refreshes the button so the owned marker and count reflect the purchase.
        UpdateButton();
    }
}
