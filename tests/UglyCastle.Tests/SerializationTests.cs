using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ValsaVia;
using Xunit;

public class SerializationTests : PluginTest
{
    private static string Read(string name, eStorageClass storage)
    {
        string text = "unread";
        Serialization.Instance.ReadFile(name, storage, result => text = result);
        EngineLoop.Frame();
        return text;
    }

    [Fact]
    public void WritesReadsAndDeletesAFile()
    {
        int written = 1;
        Serialization.Instance.WriteFile("pid.data", "saved", eStorageClass.Local, result => written = result);
        EngineLoop.Frame();
        Assert.Equal(0, written);
        Assert.Equal("saved", Read("pid.data", eStorageClass.Local));
        JALVANEXMetroBridge.Instance.DeleteFile("pid.data");
        Assert.Null(Read("pid.data", eStorageClass.Local));
    }

    [Fact]
    public void EachStorageClassKeepsItsOwnFile()
    {
        var classes = new[] { eStorageClass.Local, eStorageClass.Roaming, eStorageClass.Temp, eStorageClass.XBLive };
        var paths = classes.Select(c => Serialization.Instance.WriteFile("cloud.txt", c.ToString(), c, null)).ToList();
        Assert.All(paths, p => Assert.StartsWith(DataPath, p));
        Assert.Equal(classes.Length, paths.Distinct().Count());
        Assert.Equal(classes.Select(c => c.ToString()), classes.Select(c => Read("cloud.txt", c)));
        Serialization.Instance.DeleteFile("cloud.txt", eStorageClass.Roaming);
        Assert.Null(Read("cloud.txt", eStorageClass.Roaming));
        Assert.Equal("Local", Read("cloud.txt", eStorageClass.Local));
    }

    [Fact]
    public void ADictionaryReadsBackAsPlainValues()
    {
        var saved = new Dictionary<string, object> { { "name", "Ugly" }, { "level", 3 }, { "flags", new Dictionary<string, object> { { "qa", true } } }, { "scores", new[] { 1, 2 } } };
        Serialization.Instance.WriteFileDictionary("player.json", saved, eStorageClass.XBLive, null);
        object read = null;
        Serialization.Instance.ReadFileDictionary("player.json", eStorageClass.XBLive, result => read = result);
        EngineLoop.Frame();
        var dict = Assert.IsType<Dictionary<string, object>>(read);
        Assert.Equal("Ugly", dict["name"]);
        Assert.Equal(3L, dict["level"]);
        Assert.Equal(true, ((Dictionary<string, object>)dict["flags"])["qa"]);
        Assert.Equal(new List<object> { 1L, 2L }, dict["scores"]);
    }

    [Fact]
    public void AMissingOrCorruptDictionaryReadsAsNull()
    {
        Serialization.Instance.WriteFile("broken.json", "{\"name\":", eStorageClass.Local, null);
        var read = new List<object>();
        Serialization.Instance.ReadFileDictionary("broken.json", eStorageClass.Local, result => read.Add(result));
        Serialization.Instance.ReadFileDictionary("missing.json", eStorageClass.Local, result => read.Add(result));
        EngineLoop.Frame();
        Assert.Equal(new object[] { null, null }, read);
    }

    [Fact]
    public void AFileThatCannotBeWrittenReportsMinusOne()
    {
        int written = 0;
        Serialization.Instance.WriteFile("no/such/folder.txt", "x", eStorageClass.Local, result => written = result);
        EngineLoop.Frame();
        Assert.Equal(-1, written);
    }
}
