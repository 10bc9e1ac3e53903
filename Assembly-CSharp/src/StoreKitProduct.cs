/// <summary>
/// One product of the store's listing, as the phone hands it to the game.
/// </summary>
public class StoreKitProduct
{
    public string productIdentifier;
    public string title;
    public string formattedPrice;
}
