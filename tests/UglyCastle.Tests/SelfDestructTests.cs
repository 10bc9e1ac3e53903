using UnityEngine;
using Xunit;

/// <summary>
/// Runs SelfDestruct timers on the simulated clock. By default the object is destroyed once
/// m_deathTime passes and the delegate fires once. m_bHideOnly only disables the renderer, a pool
/// member is deactivated rather than destroyed, and m_useDeltaTime false counts unscaled time.
/// </summary>
public class SelfDestructTests : EngineTest
{
    private static SelfDestruct Make(float deathTime)
    {
        SelfDestruct timer = new GameObject("timer").AddComponent<SelfDestruct>();
        timer.m_deathTime = deathTime;
        return timer;
    }

    [Fact]
    public void DestroysItselfWhenItsTimeRunsOut()
    {
        SelfDestruct timer = Make(1f);
        int calls = 0;
        timer.SetOnDestroyDelegate(() => calls++);
        // 0.5 s is short of the 1 s limit. Another 0.6 s brings the total to 1.1 s, past the
        // limit, so the object is gone and the delegate has run exactly once.
        RunSeconds(0.5f);
        // These checks use Unity's overloaded ==, under which a destroyed object compares equal to
        // null.
        Assert.True(timer != null);
        Assert.Equal(0, calls);
        RunSeconds(0.6f);
        Assert.True(timer == null);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void HideOnlyHidesTheRendererAndKeepsTheObject()
    {
        SelfDestruct timer = Make(0.1f);
        timer.m_bHideOnly = true;
        int calls = 0;
        timer.SetOnDestroyDelegate(() => calls++);
        Renderer shape = timer.gameObject.AddComponent<MeshRenderer>();
        RunSeconds(0.2f);
        Assert.False(shape.enabled);
        Assert.True(timer.gameObject.activeSelf);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void PoolMemberIsReturnedToItsPool()
    {
        SelfDestruct timer = Make(0.1f);
        timer.gameObject.AddComponent<JALVANEXGameObjectPoolMember>();
        RunSeconds(0.2f);
        Assert.True(timer != null);
        Assert.False(timer.gameObject.activeSelf);
    }

    [Fact]
    public void RealTimeCountdownRunsWhileTheGameIsPaused()
    {
        SelfDestruct gameTimer = Make(0.5f);
        SelfDestruct realTimer = Make(0.5f);
        realTimer.m_useDeltaTime = false;
        // With timeScale 0 game time stands still, so only the real-time timer reaches its 0.5 s
        // within the 0.6 s run.
        Time.timeScale = 0f;
        RunSeconds(0.6f);
        Assert.True(gameTimer != null);
        Assert.True(realTimer == null);
    }
}
