/*
 * Tests of AsyncOpsManager, which polls Windows Runtime async operations from the engine loop
 * through the bridge's _PollAsyncOps hook. Once an operation finishes, its callback is called.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using ValsaVia;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Xunit;

public class AsyncOpsManagerTests : PluginTest
{
    [Fact]
    public void PollsAPendingOpEachFrameUntilItEndsThenRemovesThePoll()
    {
        var work = new TaskCompletionSource<int>();
        int calls = 0;
        AsyncOpsManager.Instance.AddOp(work.Task.AsAsyncOperation(), info => calls++);
        EngineLoop.Frames(2);
        Assert.Equal(0, calls);
        // The bridge holds the poll hook only while an op is pending. It is removed once the last
        // op completes and its callback has run.
        Assert.NotNull(JALVANEXMetroBridge.Instance._PollAsyncOps);
        work.SetResult(1);
        EngineLoop.Frames(2);
        Assert.Equal(1, calls);
        Assert.Null(JALVANEXMetroBridge.Instance._PollAsyncOps);
    }

    [Fact]
    public void AnOpAddedFromACallbackIsPolledNextFrame()
    {
        string done = "";
        AsyncOpsManager.Instance.AddOp(CurrentApp.LoadListingInformationAsync(), first =>
        {
            done += "first ";
            AsyncOpsManager.Instance.AddOp(CurrentApp.LoadListingInformationAsync(), second => done += "second");
        });
        // An op added from inside a callback is not polled in the same pass, so its callback runs
        // one frame later.
        EngineLoop.Frame();
        Assert.Equal("first ", done);
        EngineLoop.Frame();
        Assert.Equal("first second", done);
    }

    [Fact]
    public void APollFromInsideACallbackThrows()
    {
        Exception thrown = null;
        // Calling PollOps from inside a callback during polling throws InvalidOperationException.
        // Record.Exception catches it here so it does not escape the frame.
        AsyncOpsManager.Instance.AddOp(CurrentApp.LoadListingInformationAsync(), info => thrown = Record.Exception(() => AsyncOpsManager.Instance.PollOps()));
        EngineLoop.Frame();
        Assert.IsType<InvalidOperationException>(thrown);
    }
}
