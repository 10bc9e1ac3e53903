/*
 * Checks how the player profile is saved to "<pid>.data" in the test data folder. Each file holds
 * two length-prefixed strings: the profile JSON and a SHA checksum of a fixed key, the device id
 * and that JSON. SavedPlayer creates a profile, sets "stars", marks it dirty and runs a frame so
 * that the save happens. The tests cover reloading, refusing tampered files, keeping the previous
 * save as ".backup", periodic checks, the first-run local profile and deletion.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class JALVANEXPlayerTests : PluginTest
{
    private string SaveFile(string pid)
    {
        return Path.Combine(DataPath, pid + ".data");
    }

    /// <summary>The save's two length-prefixed strings: the profile JSON and its checksum.</summary>
    private static string[] ReadSave(string file)
    {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
        {
            return new[] { reader.ReadString(), reader.ReadString() };
        }
    }

    private static JALVANEXPlayer SavedPlayer(string pid, int stars)
    {
        JALVANEXPlayer player = JALVANEXPlayer.Instance;
        player.CreateNewPlayer(pid, false);
        player.PlayerExtra["stars"].SetValue(stars);
        // Marking the profile dirty is what makes the next frame write the file.
        player.SetDirty();
        EngineLoop.Frame();
        return player;
    }

    [Fact]
    public void SavedProfileCarriesADeviceChecksumAndComesBackAsTheLastPlayer()
    {
        SavedPlayer("42", 7);
        string[] save = ReadSave(SaveFile("42"));
        // Binding the checksum to the device id means a file copied from another device would not
        // match.
        Assert.Equal(JALVANEXCrypt.SHASum("SAVE_CHECKSUM_KEY_PLACEHOLDER" + SystemInfo.deviceUniqueIdentifier + save[0]), save[1]);

        EngineLoop.Reset();
        JALVANEXPlayer.Instance.LoadLastPlayer();
        Assert.Equal("42", JALVANEXPlayer.Instance.PID);
        Assert.Equal(7, JALVANEXPlayer.Instance.PlayerExtra["stars"].AsInt());
    }

    [Fact]
    public void TamperedSaveIsRefused()
    {
        JALVANEXPlayer player = SavedPlayer("42", 7);
        string[] save = ReadSave(SaveFile("42"));
        using (BinaryWriter writer = new BinaryWriter(File.Create(SaveFile("42"))))
        {
            // Only the JSON is changed, so the old checksum no longer matches it.
            writer.Write(save[0].Replace("\"7\"", "\"99\""));
            writer.Write(save[1]);
        }

        bool loaded = false;
        bool failed = false;
        // With a failure callback supplied, the refused load calls it and leaves the profile in
        // memory at 7.
        player.LoadPlayer("42", () => loaded = true, () => failed = true);
        Assert.True(failed);
        Assert.False(loaded);
        Assert.Equal(7, player.PlayerExtra["stars"].AsInt());

        // Without a failure callback, the same bad file still reports loaded but leaves PID empty.
        player.LoadPlayer("42", () => loaded = true);
        Assert.True(loaded);
        Assert.Equal(string.Empty, player.PID);
    }

    [Fact]
    public void PreviousSaveIsKeptAsBackupAndABadBackupDoesNotStopLoading()
    {
        JALVANEXPlayer player = SavedPlayer("42", 7);
        player.PlayerExtra["stars"].SetValue(8);
        player.SaveData();
        // The second save moves the first save to the backup, so the backup still holds stars 7
        // while the main file has 8.
        Assert.Contains("\"stars\":\"7\"", ReadSave(SaveFile("42") + ".backup")[0]);

        File.WriteAllText(SaveFile("42") + ".backup", "garbage");
        EngineLoop.Reset();
        bool failed = false;
        // An unreadable backup is not reported as a failure, because the main file alone gives 8.
        JALVANEXPlayer.Instance.LoadPlayer("42", null, () => failed = true);
        Assert.False(failed);
        Assert.Equal(8, JALVANEXPlayer.Instance.PlayerExtra["stars"].AsInt());
    }

    [Fact]
    public void PeriodicCheckSavesTheLoadedPlayersChange()
    {
        JALVANEXPlayer player = SavedPlayer("42", 7);
        player.PlayerExtra["stars"].SetValue(8);
        // CheckData writes the change at once, with no need for SetDirty or a frame.
        player.CheckData();
        Assert.Contains("\"stars\":\"8\"", ReadSave(SaveFile("42"))[0]);
    }

    [Fact]
    public void FirstRunStartsTheLocalProfileAndSavesIt()
    {
        JALVANEXPlayer player = JALVANEXPlayer.Instance;
        // SetLocalPlayer is the callback for when no last player exists, and it creates profile
        // "0", records it as "lastPlayer" and saves it on the next frame.
        player.LoadLastPlayer(player.SetLocalPlayer);
        EngineLoop.Frame();
        Assert.Equal("0", player.PID);
        Assert.Equal("0", PlayerPrefs.GetString("lastPlayer"));
        Assert.True(File.Exists(SaveFile("0")));
    }

    [Fact]
    public void DeletedProfileIsRemovedFromTheDataFolderThroughThePlugin()
    {
        SavedPlayer("0", 7);
        // Passing true makes the plugin remove the file from the data folder.
        JALVANEXPlayer.DeleteData("0", true);
        Assert.False(File.Exists(SaveFile("0")));
    }
}
