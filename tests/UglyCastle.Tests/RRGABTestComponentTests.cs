/*
 * Checks that an RRGABTestComponent shows its object when the test value for its ID equals its on
 * value and hides or destroys it otherwise. It also checks that a shown result is remembered
 * across an engine reset and that a forced hide holds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RRGABTestComponentTests : EngineTest
{
    private static RRGABTestComponent Gate(RRGABTestComponent.HideAction hideAction)
    {
        RRGABTestComponent gate = new GameObject("sale sign").AddComponent<RRGABTestComponent>();
        gate.m_ABValueID = "Shop.sale";
        gate.m_onValue = "on";
        gate.m_hideAction = hideAction;
        // One frame lets the component start and apply its hidden state before any value arrives.
        EngineLoop.Frame();
        return gate;
    }

    private static void Deliver(string value)
    {
        RRGABTestManager.Instance.ReceiveABTestData(new Dictionary<string, Dictionary<string, string>>
        {
            { "Shop.sale", new Dictionary<string, string> { { "description", value } } }
        });
    }

    [Fact]
    public void ShownWhenTheValueMatchesAndRememberedForTheNextRun()
    {
        RRGABTestComponent gate = Gate(RRGABTestComponent.HideAction.Scale0);
        Assert.Equal(Vector3.zero, gate.transform.localScale);
        Deliver("on");
        Assert.Equal(Vector3.one, gate.transform.localScale);

        // A reset stands for a new run: a new gate is shown at once, without a delivery.
        EngineLoop.Reset();
        Assert.Equal(Vector3.one, Gate(RRGABTestComponent.HideAction.Scale0).transform.localScale);
    }

    [Fact]
    public void OtherValueDestroysTheObject()
    {
        Deliver("off");
        // A destroyed Unity object converts to false.
        Assert.False(Gate(RRGABTestComponent.HideAction.Destroy));
    }

    [Fact]
    public void ForcedHiddenStaysHiddenWhateverTheValue()
    {
        RRGABTestComponent gate = Gate(RRGABTestComponent.HideAction.Scale0);
        gate.ForceHidden(true);
        Deliver("on");
        Assert.Equal(Vector3.zero, gate.transform.localScale);
    }
}
