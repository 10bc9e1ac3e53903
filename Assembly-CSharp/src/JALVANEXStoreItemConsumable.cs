/// <summary>
/// A store item bought again and again with in-game currency: it is never fully owned, and the
/// profile keeps how many have been bought.
/// </summary>
public class JALVANEXStoreItemConsumable : JALVANEXStoreItem
{
    public int GetConsumableCount()
    {
        return GetSavedInt("count");
    }

    public override bool IsFullyOwned()
    {
        return false;
    }

    protected override void RecordPurchase()
    {
        SetSavedInt("count", GetConsumableCount() + 1);
    }
}
