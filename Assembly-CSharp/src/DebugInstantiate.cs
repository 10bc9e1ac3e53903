/*
 * Each press of onKey spawns a copy of what as a child at this object's origin, with identity
 * rotation and unit scale.
 */
using UnityEngine;

public class DebugInstantiate : MonoBehaviour
{
	public GameObject what;
	public KeyCode onKey;

	void Start()
	{
	}

	void Update()
	{
		if (Input.GetKeyDown(onKey))
		{
			GameObject go = (GameObject)Instantiate(what);
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
	}
}
