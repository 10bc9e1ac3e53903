/*
 * On a successful purchase, unlocks the gate selected in the view model, or logs an error when
 * none is selected.
 */
using UnityEngine;
using JALVANEX_Store;

public class StoreItem_UnblockGate : MonoBehaviour, IRRGStoreItemResponder
{
	public void JALVANEXBuySuccess()
	{
		GateContext gc = MonoSingleton<ViewModel>.Instance.Context.GateInfo.GateCollection.SelectedItem;

		if ( gc == null ) {
			Debug.LogError("ERR: no gate context!");
			return;
		}

		gc.UnlockGate();
	}
}
