using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class WWWTextureTests : EngineTest
{
    private static int ActiveStreams
    {
        // Reads ms_numActive by reflection; the tests wait for it to reach zero to know that all
        // downloads have ended.
        get { return (int)typeof(WWWTexture).GetField("ms_numActive", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
    }

    /// <summary>Writes a PNG header of the given width under the test's data folder; returns its file:// address.</summary>
    private string WriteFile(string name, int width, string text = null)
    {
        byte[] png = new byte[24];
        png[0] = 0x89;
        png[1] = (byte)'P';
        png[2] = (byte)'N';
        png[3] = (byte)'G';
        // This byte is what the tests read back as the texture's width, such as 4 for poster.png.
        png[19] = (byte)width;
        png[23] = 1;
        string path = Path.Combine(Directory.CreateDirectory(DataPath).FullName, name);
        if (text == null)
        {
            File.WriteAllBytes(path, png);
        }
        else
        {
            File.WriteAllText(path, text);
        }
        return new Uri(path).AbsoluteUri;
    }

    [Fact]
    public void DownloadsAppliesAndCachesATexture()
    {
        string url = WriteFile("poster.png", 4);
        GameObject go = new GameObject("poster");
        MeshRenderer rend = go.AddComponent<MeshRenderer>();
        Material shared = new Material(Shader.Find("Diffuse"));
        rend.sharedMaterial = shared;
        WWWTexture poster = go.AddComponent<WWWTexture>();
        poster.m_serverPath = url;
        poster.m_bDownloadAtStart = true;
        Texture2D told = null;
        poster.m_onNewTextureEvent = t => told = t;
        LocalServer.FramesUntil(() => told != null);
        Assert.Equal(4, told.width);
        Assert.Same(told, rend.material.mainTexture);
        // ResetTexture must put the original shared material back on the renderer, and that
        // material never received the downloaded texture.
        poster.ResetTexture();
        Assert.Same(shared, rend.sharedMaterial);
        Assert.Null(shared.mainTexture);

        // With the file deleted, the second component can only get the texture from the cache, and
        // it gets the same instance at once, without a frame.
        File.Delete(new Uri(url).LocalPath);
        WWWTexture again = new GameObject("again").AddComponent<WWWTexture>();
        again.Download(url);
        Assert.Same(told, again.RemoteTexture);
    }

    [Fact]
    public void DownloadAskedWhileInactiveStartsWhenEnabled()
    {
        GameObject go = new GameObject("hidden");
        go.SetActive(false);
        WWWTexture tex = go.AddComponent<WWWTexture>();
        tex.Download(WriteFile("hidden.png", 8));
        go.SetActive(true);
        LocalServer.FramesUntil(() => tex.RemoteTexture != null);
        Assert.Equal(8, tex.RemoteTexture.width);
    }

    [Fact]
    public void ADownloadCutOffByANewAddressOrByHidingGivesItsStreamBack()
    {
        WWWTexture tex = new GameObject("poster").AddComponent<WWWTexture>();
        tex.Download(WriteFile("old.png", 4));
        // A second address given before the first download finishes replaces it, so only the
        // 6-wide texture arrives.
        tex.Download(WriteFile("new.png", 6));
        LocalServer.FramesUntil(() => tex.RemoteTexture != null);
        Assert.Equal(6, tex.RemoteTexture.width);

        WWWTexture hidden = new GameObject("hidden").AddComponent<WWWTexture>();
        hidden.Download(WriteFile("hidden.png", 8));
        // Hiding the object mid-download must free its stream so that the next download on another
        // object still completes; re-enabling the object resumes its own download.
        hidden.gameObject.SetActive(false);
        tex.Download(WriteFile("next.png", 5));
        LocalServer.FramesUntil(() => tex.RemoteTexture.width == 5);
        Assert.Equal(5, tex.RemoteTexture.width);
        hidden.gameObject.SetActive(true);
        LocalServer.FramesUntil(() => hidden.RemoteTexture != null);
        Assert.Equal(8, hidden.RemoteTexture.width);
    }

    [Fact]
    public void PlaceholderImageIsNotApplied()
    {
        WWWTexture tex = new GameObject("poster").AddComponent<WWWTexture>();
        tex.Download(WriteFile("placeholder.gif", 0, "GIF89a2 placeholder"));
        // Waiting until no streams are active makes sure the download has ended before the test
        // checks that the file's contents were not applied as a texture.
        LocalServer.FramesUntil(() => ActiveStreams == 0);
        Assert.Null(tex.RemoteTexture);
    }

    [Fact]
    public void FailedDownloadIsRetriedThreeTimes()
    {
        using (LocalServer server = new LocalServer())
        {
            WWWTexture tex = new GameObject("poster").AddComponent<WWWTexture>();
            tex.Download(server.Url + "missing.png");
            // One first attempt plus three retries makes four server hits; two more seconds with
            // no further hit show that the retries stop.
            LocalServer.FramesUntil(() => server.Hits("/missing.png") == 4 && ActiveStreams == 0);
            RunSeconds(2f);
            Assert.Equal(4, server.Hits("/missing.png"));
            Assert.Equal(0, ActiveStreams);
            Assert.Null(tex.RemoteTexture);
        }
    }
}
