/*
 * Checks that CustomAttach keeps a follower at the offset it had from its target when it was
 * enabled. It always follows x and z, and follows y only when m_bFollowY is set. Attach sets
 * everything while the follower is inactive, so the offset is taken after the target is assigned.
 */
using UnityEngine;
using Xunit;

public class CustomAttachTests : EngineTest
{
    /// <summary>The follower object comes first in the scene, so its own Update would run before its target's.</summary>
    private static CustomAttach Attach(bool followY)
    {
        GameObject go = new GameObject("follower");
        go.transform.position = new Vector3(1f, 2f, 0f);
        go.SetActive(false);
        CustomAttach attach = go.AddComponent<CustomAttach>();
        attach.m_bFollowY = followY;
        // The target starts at the origin, so the recorded offset is (1, 2, 0).
        attach.m_object = new GameObject("target").AddComponent<AnimateXF>().transform;
        go.SetActive(true);
        return attach;
    }

    [Fact]
    public void KeepsItsStartingOffsetFromAMovingTarget()
    {
        CustomAttach attach = Attach(true);
        attach.m_object.GetComponent<AnimateXF>().m_translateSpeeds = new Vector3(3f, 0f, 3f);
        RunSeconds(1f);
        // The target moves 3 units per second on x and z for one second, ending near (3, 0, 3);
        // adding the offset (1, 2, 0) gives (4, 2, 3).
        Assert.True(Vector3.Distance(new Vector3(4f, 2f, 3f), attach.transform.position) < 0.01f, attach.transform.position.ToString());
    }

    [Fact]
    public void AnAxisNotFollowedKeepsItsOwnValue()
    {
        CustomAttach attach = Attach(false);
        attach.m_object.position = new Vector3(5f, 5f, 0f);
        attach.transform.position = new Vector3(0f, 7f, 0f);
        // With y not followed, x becomes 5 + 1 = 6 while y keeps the 7 set by hand.
        EngineLoop.Frame();
        Assert.True(Vector3.Distance(new Vector3(6f, 7f, 0f), attach.transform.position) < 0.01f, attach.transform.position.ToString());
    }
}
