using System.Collections.Generic;

/// <summary>
/// The store: a prefab (Resources/JALVANEXStoreRegistry) whose children are the items for sale. It
/// asks the phone's store for its listing, hands each store product's listing (its price) to the
/// item that sells it, and reports the items that the store does not list.
/// </summary>
public class JALVANEXStoreRegistry : SingletonResource<JALVANEXStoreRegistry>
{
    public void GetAndCheckProductList()
    {
        if (JALVANEXMetroBridge._LoadProductInfo == null)
        {
            Debug.LogWarning("No store to list the products", "IAP");
            return;
        }

        List<string> productIds = new List<string>();
        foreach (JALVANEXStoreItemIAP item in GetComponentsInChildren<JALVANEXStoreItemIAP>(true))
        {
            productIds.Add(item.ProductId);
        }

        JALVANEXStoreKitManager.productListReceivedEvent -= OnProductList;
        JALVANEXStoreKitManager.productListRequestFailedEvent -= OnProductListFailed;
        JALVANEXStoreKitManager.productListReceivedEvent += OnProductList;
        JALVANEXStoreKitManager.productListRequestFailedEvent += OnProductListFailed;

        JALVANEXMetroBridge._LoadProductInfo(productIds);
    }

    private void OnProductList(List<StoreKitProduct> products)
    {
        StopListening();

        Dictionary<string, StoreKitProduct> listing = new Dictionary<string, StoreKitProduct>();
        if (products != null)
        {
            foreach (StoreKitProduct product in products)
            {
                listing[product.productIdentifier] = product;
            }
        }

        foreach (JALVANEXStoreItemIAP item in GetComponentsInChildren<JALVANEXStoreItemIAP>(true))
        {
            StoreKitProduct product;
            if (listing.TryGetValue(item.ProductId, out product))
            {
                item.SetProductListing(product);
            }
            else
            {
                Debug.LogError("Store item " + item.Key + ": product " + item.ProductId + " is not in the store's listing");
            }
        }
    }

    private void OnProductListFailed(string error)
    {
        StopListening();
        Debug.LogWarning("The store's listing could not be read: " + error, "IAP");
    }

    private void StopListening()
    {
        JALVANEXStoreKitManager.productListReceivedEvent -= OnProductList;
        JALVANEXStoreKitManager.productListRequestFailedEvent -= OnProductListFailed;
    }
}
