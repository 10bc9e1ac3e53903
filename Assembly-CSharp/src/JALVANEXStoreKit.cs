/// <summary>
/// The game's store.
/// </summary>
public class JALVANEXStoreKit : AutoCreatedSingleton<JALVANEXStoreKit>
{
    /// <summary>
    /// What the store hands back with a purchase.
    /// </summary>
    public class ReceiptBase
    {
        public string productId;
    }

    // The game's key and tag at its own receipt-checking service. Nothing here calls that service:
    // the phone's store reports only purchases it has been paid for.
    public static string m_jalvanexKey;
    public static string m_jalvanexVerifyTag;

    /// <summary>
    /// Readies the store for the session: starts the manager that turns the phone's store reports
    /// into the purchase events, so that no report is missed. The key is the licence key of stores
    /// whose receipts the game checks itself; the phone's store checks its own, so it is not used.
    /// </summary>
    public void Init(string storeKey)
    {
        AutoCreatedSingleton<JALVANEXStoreKitManager>.CreateInstance();
    }
}
