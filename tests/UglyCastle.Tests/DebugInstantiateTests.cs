/*
 * Checks that DebugInstantiate makes exactly one child copy of its what object when its key is
 * pressed. The copy is placed at the spawner's position and rotation rather than at the source's
 * pose.
 */
using UnityEngine;
using Xunit;

public class DebugInstantiateTests : EngineTest
{
    [Fact]
    public void KeyPressSpawnsOneCopyAtItsOwnPose()
    {
        GameObject what = new GameObject("what");
        what.transform.position = new Vector3(5f, 5f, 5f);
        what.transform.localScale = new Vector3(3f, 3f, 3f);
        DebugInstantiate spawner = new GameObject("spawner").AddComponent<DebugInstantiate>();
        spawner.what = what;
        spawner.onKey = KeyCode.D;
        spawner.transform.position = new Vector3(1f, 2f, 3f);
        spawner.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        spawner.transform.localScale = new Vector3(2f, 2f, 2f);
        EngineLoop.Frame();
        // Without the key, running a frame must spawn nothing.
        Assert.Equal(0, spawner.transform.childCount);
        Input.PressKey(KeyCode.D);
        // The key is held for two frames yet one copy is expected, so spawning reacts to the
        // press, not to the key being held.
        EngineLoop.Frames(2);
        Input.ReleaseKey(KeyCode.D);
        Assert.Equal(1, spawner.transform.childCount);
        Transform copy = spawner.transform.GetChild(0);
        Assert.True(copy.position == spawner.transform.position);
        Assert.True(copy.rotation == spawner.transform.rotation);
        // The copy's own scale is one: it takes neither the source's scale of 3 nor the spawner's
        // 2.
        Assert.True(copy.localScale == Vector3.one);
    }
}
