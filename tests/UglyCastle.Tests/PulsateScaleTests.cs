/*
 * Checks PulsateScale's swing around a starting scale of 2, with a speed of π so that one second
 * comes to half a cycle, and checks that disabling it restores the base scale.
 */
using UnityEngine;
using Xunit;

public class PulsateScaleTests : EngineTest
{
    private static PulsateScale Make()
    {
        GameObject go = new GameObject("pulse");
        go.transform.localScale = new Vector3(2f, 2f, 2f);
        PulsateScale pulse = go.AddComponent<PulsateScale>();
        pulse.m_pulsateSpeed = Mathf.PI;
        return pulse;
    }

    [Theory]
    [InlineData(PulsateScale.ePulseDirection.BOTH, 1.8f)]
    [InlineData(PulsateScale.ePulseDirection.GROW, 2f)]
    [InlineData(PulsateScale.ePulseDirection.SHRINK, 1.6f)]
    public void SwingsTheBaseScaleInItsDirection(PulsateScale.ePulseDirection direction, float halfCycleScale)
    {
        PulsateScale pulse = Make();
        pulse.m_pulseDirection = direction;
        RunSeconds(1f);
        Assert.Equal(halfCycleScale, pulse.transform.localScale.y, 3);
    }

    [Theory]
    [InlineData(false, 2.2f)]
    [InlineData(true, 1.8f)]
    public void InRealTimeModeKeepsPulsingWhileTheGameIsPaused(bool realTime, float scaleAfterOneSecond)
    {
        PulsateScale pulse = Make();
        pulse.m_bRealTime = realTime;
        // With the time scale at zero only the real-time pulse reaches the half-cycle value of
        // 1.8; the other is expected at 2.2.
        Time.timeScale = 0f;
        RunSeconds(1f);
        Assert.Equal(scaleAfterOneSecond, pulse.transform.localScale.y, 3);
    }

    [Fact]
    public void DisablingPutsBackTheBaseScale()
    {
        PulsateScale pulse = Make();
        RunSeconds(1f);
        // Checked right after disabling, with no frame run.
        pulse.enabled = false;
        Assert.Equal(2f, pulse.transform.localScale.y);
    }
}
