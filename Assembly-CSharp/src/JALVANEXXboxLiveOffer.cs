/// <summary>
/// Wraps one offer id and, on every call, looks it up or buys it through the RRGXBoxLiveBridge
/// singleton, so results follow the bridge's latest offer list.
/// </summary>
public class JALVANEXXboxLiveOffer
{
    public JALVANEXXboxLiveOffer(string Guid)
    {
        this.m_guid = Guid;
    }

    public bool IsPurchased()
    {
        // Until offers have been received, FindOffer returns null and this reports false.
        var o = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.FindOffer(m_guid);
        if(o != null)
        {
            return o.numPurchased != 0;
        }

        return false;
    }

    public RRGXBoxLiveBridge.Offer GetOfferInfo()
    {
        var o = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.FindOffer(m_guid);
        return o;
    }

    public void Purchase()
    {
        AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.BuyOffer(this.m_guid);
    }

    private string m_guid;
}
