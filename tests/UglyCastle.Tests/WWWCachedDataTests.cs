/*
 * Drives WWWProcessor in CachedResults mode against a local server whose only body is at /news. A
 * first fetch asks the server and leaves an RRGC_* file in the data folder. Later fetches answer
 * from that file unless its text was changed, and a failed request is reported but leaves no file.
 * Each reply is recorded in m_replies as the success flag followed by the text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class WWWCachedDataTests : EngineTest
{
    private readonly LocalServer m_server = new LocalServer();
    private readonly List<string> m_replies = new List<string>();

    public WWWCachedDataTests()
    {
        // The application hash is a static field, so it is set for each test and reset in Dispose.
        JALVANEXCrypt.ms_applicationHash = "app-secret";
        m_server.Bodies["/news"] = "castle news";
    }

    public override void Dispose()
    {
        m_server.Dispose();
        JALVANEXCrypt.ms_applicationHash = string.Empty;
        base.Dispose();
    }

    private WWWProcessor Fetch(string path)
    {
        WWWProcessor processor = WWWProcessor.CreateInstance();
        processor.m_behavior = WWWProcessor.Behavior.CachedResults;
        processor.GetURL(m_server.Url + path, (ok, text) => m_replies.Add(ok + " " + text));
        return processor;
    }

    [Fact]
    public void CachesAReplyAndAnswersFromTheCacheAfterwards()
    {
        WWWProcessor first = Fetch("news");
        LocalServer.FramesUntil(() => m_replies.Count == 1);
        Assert.True(first == null);

        // No frames are run after this fetch, so its reply must come from the cache inside GetURL;
        // the single server hit confirms it.
        Fetch("news");
        Assert.Equal(new[] { "True castle news", "True castle news" }, m_replies);
        Assert.Equal(1, m_server.Hits("/news"));
    }

    [Fact]
    public void TamperedCacheIsIgnoredAndFetchedAgain()
    {
        Fetch("news");
        LocalServer.FramesUntil(() => m_replies.Count == 1);
        string file = Directory.GetFiles(DataPath, "RRGC_*").Single();
        // Editing the stored text makes the next fetch discard the file and go back to the server.
        File.WriteAllText(file, File.ReadAllText(file).Replace("castle", "free gems"));

        Fetch("news");
        LocalServer.FramesUntil(() => m_replies.Count == 2);
        Assert.Equal("True castle news", m_replies[1]);
        Assert.Equal(2, m_server.Hits("/news"));
    }

    [Fact]
    public void FailedRequestIsReportedAndNotCached()
    {
        Fetch("missing");
        LocalServer.FramesUntil(() => m_replies.Count == 1);
        Assert.Equal("False 404 Not Found", m_replies.Single());
        Assert.Empty(Directory.GetFiles(DataPath, "RRGC_*"));
    }
}
