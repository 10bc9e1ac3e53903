using UnityEngine;
using Xunit;

/// <summary>
/// Places an AudioSource object relative to an orthographic main camera and checks the stereo pan
/// that SfxCameraPan sets. ms_halfScreenX is half of the view's half-width (orthographicSize times
/// aspect), so an object placed there sits halfway from the centre to the right edge.
/// </summary>
public class SfxCameraPanTests : EngineTest
{
    private static float ms_halfScreenX;

    private static SfxCameraPan Make(bool moves, float factor)
    {
        GameObject cameraObject = new GameObject("camera");
        cameraObject.tag = "MainCamera";
        Camera cam = cameraObject.AddComponent<Camera>();
        cam.orthographic = true;
        ms_halfScreenX = 0.5f * cam.orthographicSize * cam.aspect;
        GameObject go = new GameObject("sound");
        go.transform.position = new Vector3(ms_halfScreenX, 0f, 10f);
        go.AddComponent<AudioSource>();
        SfxCameraPan pan = go.AddComponent<SfxCameraPan>();
        pan.m_bMoves = moves;
        pan.m_panFactor = factor;
        return pan;
    }

    [Fact]
    public void PansWithTheObjectsScreenPosition()
    {
        SfxCameraPan pan = Make(true, 1f);
        EngineLoop.Frame();
        // Halfway to the right with factor 1 gives a pan of 0.5. A moving source moved to the
        // mirror position follows it to -0.5.
        Assert.Equal(0.5f, pan.audio.pan, 3);
        pan.transform.position = new Vector3(-ms_halfScreenX, 0f, 10f);
        EngineLoop.Frame();
        Assert.Equal(-0.5f, pan.audio.pan, 3);
    }

    [Fact]
    public void StillObjectIsPannedOnceWithinRange()
    {
        // Factor 4 turns 0.5 into 2, which the assertion shows clamped to 1. A still source is
        // panned once and then disables itself, so moving it afterwards changes nothing.
        SfxCameraPan pan = Make(false, 4f);
        EngineLoop.Frame();
        Assert.Equal(1f, pan.audio.pan, 3);
        Assert.False(pan.enabled);
        pan.transform.position = new Vector3(-ms_halfScreenX, 0f, 10f);
        EngineLoop.Frame();
        Assert.Equal(1f, pan.audio.pan, 3);
    }

    [Fact]
    public void TheViewsCentreIsTheHUDsCentreAlsoWithBandsAboveAndBelow()
    {
        GameObject cameraObject = new GameObject("camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        // After the cameras are fitted to a 1:1 ratio, a point on the view's axis must still map
        // to the HUD's vertical centre, 0.
        RRGUITools.AdjustCamerasToAspectRatios(Screen.width, Screen.height, 1f, 1f);
        Assert.Equal(0f, RRGUITools.WorldToHUDPosition(new Vector3(0f, 0f, 10f)).y, 3);
    }
}
