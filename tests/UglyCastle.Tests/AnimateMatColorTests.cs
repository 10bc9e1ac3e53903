/*
 * Tests of AnimateMatColor, which fades renderer colours from m_from to m_to over m_animTime. Each
 * object starts with a blue shared material and is set to fade from white to black over one
 * second.
 */
using UnityEngine;
using Xunit;

public class AnimateMatColorTests : EngineTest
{
    private static Renderer AddRenderer(GameObject go)
    {
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Diffuse")) { color = Color.blue };
        return r;
    }

    private static AnimateMatColor Make(GameObject go)
    {
        AnimateMatColor anim = go.AddComponent<AnimateMatColor>();
        anim.m_from = Color.white;
        anim.m_to = Color.black;
        anim.m_animTime = 1f;
        return anim;
    }

    [Fact]
    public void FadesFromOneColourToTheOtherAfterItsDelay()
    {
        GameObject go = new GameObject("fade");
        Renderer r = AddRenderer(go);
        Make(go).m_delayTime = 0.5f;
        // Before the 0.5 second delay the colour is still the untouched blue. At 1.0 seconds the
        // fade is halfway, so red and blue are both 0.5.
        RunSeconds(0.4f);
        Assert.Equal(Color.blue, r.material.color);
        RunSeconds(0.6f);
        Assert.Equal(0.5f, r.material.color.r, 2);
        Assert.Equal(0.5f, r.material.color.b, 2);
    }

    [Fact]
    public void PutsBackTheOriginalColourWhenDoneIfAsked()
    {
        GameObject go = new GameObject("fade");
        Renderer r = AddRenderer(go);
        AnimateMatColor anim = Make(go);
        anim.m_bReturnToOriginal = true;
        // When the 1 second fade ends, the component disables itself and puts the blue back.
        RunSeconds(1.5f);
        Assert.False(anim.enabled);
        Assert.Equal(Color.blue, r.material.color);
    }

    [Fact]
    public void AppliesToEveryChildRenderer()
    {
        GameObject go = new GameObject("parent");
        Renderer[] children = new Renderer[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject child = new GameObject("child");
            child.transform.parent = go.transform;
            children[i] = AddRenderer(child);
        }
        // m_bApplyToChildren extends the fade to renderers on child objects, not just the parent's
        // own.
        Make(go).m_bApplyToChildren = true;
        RunSeconds(0.5f);
        Assert.Equal(0.5f, children[0].material.color.r, 2);
        Assert.Equal(0.5f, children[1].material.color.r, 2);
    }

    [Theory]
    [InlineData(AnimateMatColor.eLoopType.None, 0.03f)]
    [InlineData(AnimateMatColor.eLoopType.Repeat, 0.8f)]
    [InlineData(AnimateMatColor.eLoopType.PingPong, 0.2f)]
    public void LoopsByStartingOverOrGoingBack(AnimateMatColor.eLoopType loop, float level)
    {
        GameObject go = new GameObject("fade");
        Renderer r = AddRenderer(go);
        AnimateMatColor anim = Make(go);
        anim.m_loop = loop;
        // At 1.2 seconds, Repeat has started over and is 0.2 seconds into white-to-black, giving
        // red 0.8. PingPong is 0.2 seconds on its way back from black, giving 0.2. Only None
        // disables itself.
        RunSeconds(1.2f);
        Assert.Equal(level, r.material.color.r, 2);
        Assert.Equal(loop != AnimateMatColor.eLoopType.None, anim.enabled);
    }
}
