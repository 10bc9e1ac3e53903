/*
 * On a successful purchase, turns ads off through the ad manager.
 */
using UnityEngine;
using JALVANEX_Store;

public class StoreItem_NoAds : MonoBehaviour, IRRGStoreItemResponder
{
	public void JALVANEXBuySuccess()
	{
		AutoCreatedSingleton<JALVANEXAdManager>.Instance.DisableAds();
	}
}
