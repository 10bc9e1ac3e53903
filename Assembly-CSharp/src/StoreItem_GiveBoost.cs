/*
 * Runs the assigned purchase action after a successful store purchase, logging an error, yet still
 * running it, when the selected boost belongs to another store object.
 */
using System;
using UnityEngine;
using JALVANEX_Store;

public class StoreItem_GiveBoost : MonoBehaviour, IRRGStoreItemResponder
{
	public Action m_boostPurchaseAction;

	public void JALVANEXBuySuccess()
	{
		BoostContext boostContext = MonoSingleton<ViewModel>.Instance.Context.SelectedBoost;
		if(boostContext.StoreItem.gameObject != this.gameObject)
		{
			Debug.LogError("SERIOUS ERR: buying item " + this.name + " but selected boost does not match: " + boostContext.StoreItem.name);
		}
		this.m_boostPurchaseAction();
	}
}
