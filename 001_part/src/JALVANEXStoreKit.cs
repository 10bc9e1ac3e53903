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
}
