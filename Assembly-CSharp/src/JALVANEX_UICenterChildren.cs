using UnityEngine;

/// <summary>
/// Keeps its children centred, left to right, on objRef.
/// </summary>
public class JALVANEX_UICenterChildren : MonoBehaviour
{
	public Transform objRef;

	void LateUpdate()
	{
		if (objRef == null || transform.childCount == 0)
		{
			return;
		}
		float sum = 0f;
		foreach (Transform child in transform)
		{
			sum += child.position.x;
		}
		Vector3 p = transform.position;
		transform.position = new Vector3(p.x + objRef.position.x - sum / transform.childCount, p.y, p.z);
	}
}
