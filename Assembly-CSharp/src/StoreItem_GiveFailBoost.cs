/*
 * After a successful purchase, applies the fail boost to the current board and tells any
 * registered listener, passing true, that the extra was bought.
 */
using System;
using UnityEngine;
using JALVANEX_Store;

public class StoreItem_GiveFailBoost : MonoBehaviour, IRRGStoreItemResponder
{
	public Action m_boostPurchaseAction;

	public void JALVANEXBuySuccess()
	{
		MonoSingleton<BlockManager>.Instance.FailCond.ApplyFailBoost();

		if(MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate != null)
		{
			MonoSingleton<ViewModel>.Instance.Context.m_PurchasedMoreOnDeathDelegate( true );
		}
	}
}
