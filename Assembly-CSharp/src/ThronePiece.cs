using UnityEngine;

public class ThronePiece : BlockPiece
{
    override public void Start()
    {
        transform.localRotation = Quaternion.identity;     // Thrones should never be rotated

        // Rotation is reset before the base Start runs, so base setup sees an unrotated throne.
        base.Start();
    }   

    // Override CrumbleWhole to not do anything
    override public void CrumbleWhole (bool physCrumble = true)
    {
    }
}
