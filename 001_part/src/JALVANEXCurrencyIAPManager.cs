/// <summary>
/// The real-money packs that grant soft currency.
/// </summary>
public class JALVANEXCurrencyIAPManager : AutoCreatedSingleton<JALVANEXCurrencyIAPManager>
{
    public class IAPInfo
    {
        public string id;
        public string price;
        public string salePrice;
        public string internalUSDPrice;
        public int currencyType;
        public int currencyValue;
    }
}
