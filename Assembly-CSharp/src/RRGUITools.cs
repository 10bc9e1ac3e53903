/*
 * Static helpers for Unity screen math and colour. They convert between world, pixel, normalized
 * and HUD coordinates, convert HSV to RGB with golden-ratio hue offsets, and fit every camera to
 * an aspect range. HUD space fixes the height at 200 units centred on the screen: y runs from +100
 * at the top to -100 at the bottom, and x spans plus or minus 100 times the aspect ratio.
 * ScreenToHUDPosition and HUDToScreenPosition are inverses, and both use GUI-style pixel y that
 * grows downward. The world-based conversions return Vector3.zero when there is no main camera.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class RRGUITools
{
    public const float golden_ratio = 0.618034f;

    /// <summary>
    /// Maps the main camera's view to -1..1 on x, left to right, and flips y so the bottom edge is
    /// 1 and the top is -1; the screen centre gives (0,0) and z is always 1.
    /// </summary>
    public static Vector3 WorldToScreenCenteredNormalized(Vector3 pos)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }

        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
        return new Vector3(
            (screenPos.x / Screen.width - 0.5f) / 0.5f,
            (-screenPos.y / Screen.height + 0.5f) / 0.5f, 1);
    }

    public static Vector3 WorldToHUDPosition(Vector3 pos)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }

        // calculate pixel position
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
        // on GUI, y starts from 0 on the top so the y is inverse of the pixel position from bottom
        screenPos.y = Screen.height - screenPos.y;
        return ScreenToHUDPosition(screenPos);
    }

    public static Vector3 ScreenToHUDPosition(Vector3 screenPos)
    {
        // calculate aspect ratio - we want the height fixed at 200
        var aspect = (float)Screen.width / Screen.height;
        // Example at 1920x1080 (aspect 1.778): GUI pixel (1920, 0) gives (177.8, 100, 1), and the
        // centre gives (0, 0, 1).
        return new Vector3(
            (screenPos.x / Screen.width - 0.5f) * 200f * aspect,
            (-screenPos.y / Screen.height + 0.5f) * 200f, 1);
    }

    public static Vector3 HUDToScreenPosition(Vector3 hudPos)
    {
        var aspect = (float)Screen.width / Screen.height;
        // Inverse of ScreenToHUDPosition: HUD (177.8, 100) at 1920x1080 returns (1920, 0), with y
        // measured from the top.
        return new Vector3(
            (hudPos.x / (200f * aspect) + 0.5f) * Screen.width,
            (hudPos.y / 200f - 0.5f) * -Screen.height, 1);
    }

    /// <summary>
    /// Unlike WorldToScreenCenteredNormalized, y is not flipped here: the bottom is -1, the top is
    /// 1, and z is 0.
    /// </summary>
    public static Vector3 ScreenToScreenNormalized(Vector3 screenPos)
    {
        Vector3 normPos;

        normPos.x = (screenPos.x / Screen.width - 0.5f) / 0.5f;
        normPos.y = (screenPos.y / Screen.height - 0.5f) / 0.5f;
        normPos.z = 0f;

        return normPos;
    }

    public static Vector3 CameraToCameraPosition(Vector3 pos, Camera fromCamera, Camera toCamera)
    {
        // convert the position from one camera's world space to another camera's world space
        pos = fromCamera.WorldToScreenPoint(pos);
        // The z from WorldToScreenPoint is the distance from fromCamera, and ScreenToWorldPoint
        // reuses it as the distance from toCamera.
        return toCamera.ScreenToWorldPoint(pos);
    }

    /// <summary>
    /// Walks up the parent chain recursively, so any ancestor counts, not only the direct parent. A
    /// null t returns false, and a null parent matches once the walk reaches a root, so any
    /// non-null t then returns true.
    /// </summary>
    public static bool CheckIsChildOf(Transform t, Transform parent)
    {
        if (null != t && t.parent == parent)
        {
            return true;
        }

        return null != t && null != t.parent ? CheckIsChildOf(t.parent, parent) : false;
    }

    public static Color hsv_to_rgb(float h, float s, float v)
    {
        // h is expected in [0,1): h*6 picks one of six hue sectors and f is the position inside
        // it, and any i outside 0..5 leaves Color.white. Example: h=0.5, s=1, v=1 gives i=3, f=0,
        // p=0, q=1, so the result is (0,1,1).
        int i = Mathf.FloorToInt((h * 6f));
        float f = h * 6 - i;
        float p = v * (1 - s);
        float q = v * (1 - f * s);
        float t = v * (1 - (1 - f) * s);

        Color hsv_color = Color.white;

        switch (i)
        {
            case 0: hsv_color = new Color(v, t, p); break;
            case 1: hsv_color = new Color(q, v, p); break;
            case 2: hsv_color = new Color(p, v, t); break;
            case 3: hsv_color = new Color(p, q, v); break;
            case 4: hsv_color = new Color(t, p, v); break;
            case 5: hsv_color = new Color(v, p, q); break;
            default: break;
        }

        return hsv_color;
    }

    public static Color RandomHSVCompliment(Random r, float h, float s, float v)
    {
        // Example with h=0.5: 0.5+0.618 wraps to 0.118, or 0.5-0.618+1 gives 0.882. Adding 1
        // before the % keeps the result non-negative for h in [0,1).
        return r.Next() % 2 == 0 ? hsv_to_rgb((h + golden_ratio) % 1, s, v) : hsv_to_rgb((h - golden_ratio + 1) % 1, s, v);
    }

    /// <summary>
    /// Sets the pixel rect of every camera not tagged ClearCamera so the visible area's aspect
    /// stays within [minAspect, maxAspect]; w and h are the full pixel size.
    /// </summary>
    public static void AdjustCamerasToAspectRatios(int w, int h, float minAspect, float maxAspect)
    {
        int yOffset = 0;
        int xOffset = 0;
        int width = w;
        int height = h;
        float deviceAspect = (float)width / (float)height;
        if (deviceAspect > maxAspect)
        {
            // We must cut off sides
            height = h;
            // Example: 2560x1080 with maxAspect 16/9 gives width 1920 and xOffset 320, centring
            // the view between two 320-pixel bars.
            width = Mathf.RoundToInt(height * maxAspect);
            yOffset = 0;
            xOffset = (w - width) / 2;
        }
        else if (deviceAspect < minAspect)
        {
            // We must cut off top and bottom
            width = w;
            // Example: 1024x768 with minAspect 1.5 gives height 683 (rounded from 682.7) and
            // yOffset 42.
            height = Mathf.RoundToInt(width / minAspect);
            xOffset = 0;
            yOffset = (h - height) / 2;
        }

        Debug.Log("New Ratio: " + xOffset + " " + yOffset + " " + width + " " + height, "system");

        bool clearFound = false;
        foreach (Camera c in Camera.allCameras)
        {
            // Cameras tagged ClearCamera keep their existing rect.
            if (!c.gameObject.CompareTag("ClearCamera"))
            {
                c.pixelRect = new Rect(xOffset, yOffset, width, height);
            }
            else
            {
                clearFound = true;
            }
        }

        // If we didn't find a black camera to clear the background of our game then lets add one.
        if (!clearFound)
        {
            GameObject clearCameraPrefab = Resources.Load("ClearCamera") as GameObject;
            // If the prefab can't be loaded, no camera is added and nothing is reported; a created
            // camera survives scene loads.
            if (clearCameraPrefab != null)
            {
                GameObject clearCamera = UnityEngine.Object.Instantiate(clearCameraPrefab) as GameObject;
                UnityEngine.Object.DontDestroyOnLoad(clearCamera);
                ms_clearToBlack = clearCamera.camera;
            }
        }
    }

    private static Camera ms_clearToBlack = null;
}
