/*
 * On a successful purchase, refills all of the player's lives and closes the lives panel.
 */
using UnityEngine;
using JALVANEX_Store;

public class StoreItem_GiveLives : MonoBehaviour, IRRGStoreItemResponder
{
	public void JALVANEXBuySuccess()
	{
		AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.RefreshAllLives();
		MonoSingleton<PopupManager>.Instance.DismissLivesPanel();
	}
}
