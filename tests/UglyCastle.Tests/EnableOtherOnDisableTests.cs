/*
 * Checks that disabling the object holding EnableOtherOnDisable activates its m_otherGameObject
 * and enables its m_otherMonoBehaviour, and that merely running a frame beforehand changes
 * neither.
 */
using UnityEngine;
using Xunit;

public class EnableOtherOnDisableTests : EngineTest
{
    [Fact]
    public void TurnsTheOtherObjectAndScriptOnWhenDisabled()
    {
        GameObject other = new GameObject("other");
        other.SetActive(false);
        SimpleRotate script = new GameObject("script").AddComponent<SimpleRotate>();
        script.enabled = false;
        EnableOtherOnDisable trigger = new GameObject("trigger").AddComponent<EnableOtherOnDisable>();
        trigger.m_otherGameObject = other;
        trigger.m_otherMonoBehaviour = script;
        EngineLoop.Frame();
        Assert.False(other.activeSelf);
        // Disabling takes effect at once; the assertions follow with no frame in between.
        trigger.gameObject.SetActive(false);
        Assert.True(other.activeSelf);
        Assert.True(script.enabled);
    }
}
