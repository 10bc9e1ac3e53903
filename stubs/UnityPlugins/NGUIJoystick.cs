// Stand-in for the on-screen joystick widget the game's stick input listens to: a drag on the
// widget is passed on to the scripts of its object as OnJoystick, in units of the stick's radius.
using UnityEngine;

public class UIJoystick : MonoBehaviour
{
    /// <summary>How far, in pixels, a drag goes for one unit of stick deflection.</summary>
    public float radius = 32f;

    private void OnDrag(Vector2 delta)
    {
        SendMessage("OnJoystick", delta / radius, SendMessageOptions.DontRequireReceiver);
    }
}
