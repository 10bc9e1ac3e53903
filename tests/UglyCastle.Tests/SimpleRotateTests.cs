using UnityEngine;
using Xunit;

/// <summary>
/// Spins an object at 90° per second about z. The expected 45° after 15 frames means each frame
/// advances game time by 1/30 s.
/// </summary>
public class SimpleRotateTests : EngineTest
{
    [Fact]
    public void TurnsAtItsRatePerSecondOfGameTime()
    {
        SimpleRotate spinner = new GameObject("spinner").AddComponent<SimpleRotate>();
        spinner.m_rotateRates = new Vector3(0f, 0f, 90f);
        EngineLoop.Frames(15);
        Assert.Equal(45f, spinner.transform.localRotation.eulerAngles.z, 2);
    }
}
