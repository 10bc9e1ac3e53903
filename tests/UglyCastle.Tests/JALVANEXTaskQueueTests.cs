using System.Collections.Generic;
using JALVANEXCommon;
using Xunit;

public class JALVANEXTaskQueueTests
{
    [Fact]
    public void TasksRunInOrderEachAfterTheLastEndsAndAFailureIsReportedAtTheEnd()
    {
        JALVANEXTaskQueue queue = new JALVANEXTaskQueue();
        List<string> log = new List<string>();
        queue.AddTask(() => log.Add("first"));
        queue.AddTask(() => log.Add("second"));
        queue.m_onTasksCompleteDelegate = () => log.Add("complete");
        queue.m_onTasksErrorDelegate = () => log.Add("error");

        queue.StartTasks();
        Assert.Equal(new[] { "first" }, log);
        queue.ExecuteNext(false);
        Assert.Equal(new[] { "first", "second" }, log);
        Assert.False(queue.HasTasks);
        queue.ExecuteNext(true);
        Assert.Equal(new[] { "first", "second", "error" }, log);

        queue.AddTask(() => log.Add("third"));
        queue.StartTasks();
        queue.ExecuteNext(true);
        Assert.Equal("complete", log[log.Count - 1]);
    }
}
