/*
 * Component with an empty Start and no other members.
 */
using UnityEngine;

public class DisableUnlessW8 : MonoBehaviour {

	void Start () {
	}
	
}
