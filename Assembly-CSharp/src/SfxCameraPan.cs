using UnityEngine;

public class SfxCameraPan : MonoBehaviour 
{
	// This script pans the sound based on the gameobject's screen space position

    public bool m_bMoves = false;
    public float m_panFactor = 1.0f;

	// Use this for initialization
	void Start () 
	{
		// Sets the pan once even when the component is about to disable itself.
		Update();

		if( m_bMoves == false || audio == null )
		{
			enabled = false;
		}

	}
	
	// Update is called once per frame
	void Update () 
	{
		if( audio == null )
		{
			return;
		}

		Vector3 pos =  RRGUITools.WorldToScreenCenteredNormalized( transform.position );
		// Screen x is centered, so the object at mid-screen gives pan 0; the clamp keeps large
		// factors within -1..1.
		audio.pan = Mathf.Clamp(pos.x * m_panFactor, -1f,1f);
	}
}
