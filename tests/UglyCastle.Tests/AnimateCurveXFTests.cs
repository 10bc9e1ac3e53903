/*
 * Tests of AnimateCurveXF, stepped through the engine loop by RunSeconds. The component moves an
 * object from its start pose toward a target position, scale and colour along curves. As the
 * numbers below show, each loop takes one second.
 */
using UnityEngine;
using Xunit;

public class AnimateCurveXFTests : EngineTest
{
    private static AnimateCurveXF Make(int loops)
    {
        AnimateCurveXF anim = new GameObject("curve").AddComponent<AnimateCurveXF>();
        anim.m_targetPosition = new Vector3(4f, 0f, 0f);
        anim.m_numLoopTimes = loops;
        return anim;
    }

    [Fact]
    public void BlendsTowardTheTargetPoseAndColourOnItsOwnMaterial()
    {
        GameObject go = new GameObject("curve");
        Material shared = new Material(Shader.Find("Diffuse"));
        go.AddComponent<MeshRenderer>().sharedMaterial = shared;
        AnimateCurveXF anim = go.AddComponent<AnimateCurveXF>();
        anim.m_targetPosition = new Vector3(4f, 0f, 0f);
        anim.m_targetLocalScale = new Vector3(3f, 3f, 3f);
        anim.m_targetColor = Color.red;
        anim.m_scaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        anim.m_colorCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // Half a second in, every property is halfway: x is 2 of 4, scale is 2 between 1 and 3,
        // and green is 0.5 between white and red.
        RunSeconds(0.5f);
        Assert.Equal(2f, go.transform.position.x, 3);
        Assert.Equal(2f, go.transform.localScale.y, 3);
        Assert.Equal(0.5f, go.renderer.material.color.g, 3);
        // The shared material stays white, so the colour is applied to the renderer's own material
        // instance.
        Assert.Equal(Color.white, shared.color);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LandsOnTheTargetAfterItsLoopsThenStopsOrHides(bool destroyOnComplete)
    {
        AnimateCurveXF anim = Make(1);
        anim.m_destroyOnComplete = destroyOnComplete;
        // With one loop, 1.2 seconds is past the end, so x has landed on 4.
        RunSeconds(1.2f);
        Assert.Equal(4f, anim.transform.position.x, 3);
        // With destroyOnComplete, the object is deactivated and the component stays enabled.
        // Otherwise the component disables itself and the object stays active.
        Assert.Equal(destroyOnComplete, anim.enabled);
        Assert.Equal(!destroyOnComplete, anim.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutLoopCountRunsForeverWrappingItsTime()
    {
        AnimateCurveXF anim = Make(0);
        // With 0 loops the time wraps, so 2.5 seconds acts as 0.5 and gives x 2.
        RunSeconds(2.5f);
        Assert.Equal(2f, anim.transform.position.x, 2);
        Assert.True(anim.enabled);
    }

    [Theory]
    [InlineData(false, 0f)]
    [InlineData(true, 2f)]
    public void RealDeltaTimeKeepsItMovingWhileTheGameIsPaused(bool realTime, float x)
    {
        AnimateCurveXF anim = Make(1);
        anim.m_useRealDeltaTime = realTime;
        // With timeScale 0, only real delta time moves it: 0.5 seconds gives x 2, and without it x
        // stays at 0.
        Time.timeScale = 0f;
        RunSeconds(0.5f);
        Assert.Equal(x, anim.transform.position.x, 3);
    }

    [Fact]
    public void LevelResetPlaysItAgainFromTheStartPose()
    {
        AnimateCurveXF anim = Make(1);
        RunSeconds(1.2f);
        // A level reset after completion re-enables the component from the start pose, so another
        // 0.5 seconds gives x 2.
        JALVANEXLevelResetManager.Instance.Reset();
        RunSeconds(0.5f);
        Assert.Equal(2f, anim.transform.position.x, 3);
        Assert.True(anim.enabled);
    }
}
