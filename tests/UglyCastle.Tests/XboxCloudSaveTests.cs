/*
 * Checks Xbox Live cloud storage through the bridge. A dictionary written under a name reads back
 * equal, and a config download started before sign-in is announced with no data once the gamer
 * signs in.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class XboxCloudSaveTests : XboxLiveTest
{
    private static readonly Dictionary<string, object> Saved = new Dictionary<string, object> { { "name", "Ugly" }, { "level", 12L } };

    [Fact]
    public void ASaveDictionaryWrittenToXboxLiveStorageReadsBack()
    {
        // Starts at 1 so that the expected 0 shows the callback ran.
        int written = 1;
        string path = Bridge.CloudWriteFileDictionary("progress.json", Saved, result => written = result);
        Assert.StartsWith(DataPath, path);
        Pump();
        Assert.Equal(0, written);

        object read = null;
        Bridge.CloudReadFileDictionary("progress.json", false, dict => read = dict);
        Pump();
        Assert.Equal(Saved, Assert.IsType<Dictionary<string, object>>(read));
    }

    [Fact]
    public void TheTitleConfigReadAtSignInIsAnnouncedWithNoData()
    {
        Bridge.CloudWriteFileDictionary("config.json", Saved, result => { });
        JALVANEXConfigTMS config = new GameObject("tms").AddComponent<JALVANEXConfigTMS>();
        config.DownloadCfg("config.json");
        bool announced = false;
        // announced stays false unless the update callback runs and finds no data.
        config.RegisterForUpdates(c => announced = c.GetData() == null);
        SignIn();
        Assert.True(announced);
    }
}
