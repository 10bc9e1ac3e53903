using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a menu button (back, close, pause) so the device's Back key presses it. The phone's Back
/// key reaches the game as the Escape key; the button enabled most recently takes it and is sent
/// OnClick, as a tap would. While sIsBackButtonEnabled is false the key is ignored.
/// </summary>
public class JALVANEX_UIDeviceBackButton : MonoBehaviour
{
    public static bool sIsBackButtonEnabled = true;

    private static readonly List<JALVANEX_UIDeviceBackButton> ms_enabledButtons = new List<JALVANEX_UIDeviceBackButton>();
    private static int ms_lastHandledFrame = -1;

    private void OnEnable()
    {
        ms_enabledButtons.Remove(this);
        ms_enabledButtons.Add(this);
    }

    private void OnDisable()
    {
        ms_enabledButtons.Remove(this);
    }

    private void Update()
    {
        if (!sIsBackButtonEnabled || !Input.GetKeyUp(KeyCode.Escape))
        {
            return;
        }

        // One press, one button: a button that the click opens must not take the same press.
        if (ms_lastHandledFrame == Time.frameCount || ms_enabledButtons[ms_enabledButtons.Count - 1] != this)
        {
            return;
        }

        ms_lastHandledFrame = Time.frameCount;
        gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
}
