/*
 * Tests of AnimateXF, which moves, turns and scales an object at constant rates per second. It
 * works in world or own space, optionally through a kinematic Rigidbody, and stops after
 * m_animTime when that is set.
 */
using UnityEngine;
using Xunit;

public class AnimateXFTests : EngineTest
{
    private static AnimateXF Make(Vector3 speeds)
    {
        AnimateXF anim = new GameObject("anim").AddComponent<AnimateXF>();
        anim.m_translateSpeeds = speeds;
        return anim;
    }

    [Fact]
    public void MovesTurnsAndScalesAtItsRatesPerSecond()
    {
        AnimateXF anim = Make(new Vector3(3f, 0f, 0f));
        anim.m_rotationSpeed = 90f;
        anim.m_scaleSpeeds = new Vector3(1f, 0f, 0f);
        // At half a second, x is 3 × 0.5 = 1.5, the turn is 90 × 0.5 = 45 degrees about y (the
        // default axis), and scale is 1 + 0.5 = 1.5.
        RunSeconds(0.5f);
        Assert.Equal(1.5f, anim.transform.position.x, 3);
        Assert.Equal(45f, anim.transform.rotation.eulerAngles.y, 1);
        Assert.Equal(1.5f, anim.transform.localScale.x, 3);
    }

    [Theory]
    [InlineData(Space.World, 0f, 3f, false)]
    [InlineData(Space.Self, 3f, 0f, false)]
    [InlineData(Space.Self, 3f, 0f, true)]
    public void TranslatesAlongWorldOrOwnAxes(Space space, float x, float z, bool withBody)
    {
        AnimateXF anim = Make(new Vector3(0f, 0f, 3f));
        anim.m_translateSpace = space;
        if (withBody)
        {
            anim.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }
        // Turned 90 degrees about y, the object's own z points along world x. So Self moves it to
        // x 3 while World keeps it on z 3, and a kinematic body must give the same result.
        anim.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        RunSeconds(1f);
        Assert.True(Vector3.Distance(new Vector3(x, 0f, z), anim.transform.position) < 0.01f, anim.transform.position.ToString());
    }

    [Theory]
    [InlineData(Space.World)]
    [InlineData(Space.Self)]
    public void BodyWithRigidbodyTurnsAboutTheSameAxisAsWithout(Space space)
    {
        AnimateXF[] anims = { Make(Vector3.zero), Make(Vector3.zero) };
        // Only the second object has a kinematic body. Both must end at the same rotation in
        // either space.
        anims[1].gameObject.AddComponent<Rigidbody>().isKinematic = true;
        foreach (AnimateXF anim in anims)
        {
            anim.m_rotationAxis = Vector3.right;
            anim.m_rotationSpace = space;
            anim.m_rotationSpeed = 90f;
            anim.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        }
        RunSeconds(1f);
        Assert.True(anims[0].transform.rotation == anims[1].transform.rotation, anims[1].transform.rotation.eulerAngles.ToString());
    }

    [Fact]
    public void BodyWithRigidbodyMovesOnceAFrameThroughPhysics()
    {
        AnimateXF anim = Make(new Vector3(3f, 0f, 0f));
        anim.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        RunSeconds(1f);
        // With a body, the move goes through physics once a frame and still adds up to 3 over one
        // second.
        Assert.Equal(3f, anim.transform.position.x, 2);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StopsWhenItsTimeIsSpentAndHidesWhenAskedTo(bool destroyWhenDone)
    {
        AnimateXF anim = Make(new Vector3(3f, 0f, 0f));
        anim.m_animTime = 0.45f;
        anim.m_bDestroyWhenDone = destroyWhenDone;
        RunSeconds(1f);
        Assert.Equal(1.4f, anim.transform.position.x, 3);
        Assert.Equal(destroyWhenDone, anim.enabled);
        // m_bDestroyWhenDone deactivates the object rather than destroying it, so the reference is
        // still alive.
        Assert.Equal(!destroyWhenDone, anim.gameObject.activeSelf);
        Assert.True(anim != null);
    }

    [Fact]
    public void LevelResetPlaysTheTimedAnimationAgainFromTheStart()
    {
        AnimateXF anim = Make(new Vector3(3f, 0f, 0f));
        anim.m_animTime = 0.45f;
        RunSeconds(1f);
        // The reset puts x back to 0 at once and re-enables the timed animation, which then stops
        // again at the same 1.4.
        JALVANEXLevelResetManager.Instance.Reset();
        Assert.Equal(0f, anim.transform.position.x);
        RunSeconds(1f);
        Assert.Equal(1.4f, anim.transform.position.x, 3);
        Assert.False(anim.enabled);
    }
}
