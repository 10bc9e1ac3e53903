/*
 * Checks EvvolorNode, a tree of dictionaries, lists and values. A profile built in code must come
 * back unchanged through a MiniJSON round trip. Setting an equal value must mark nothing dirty,
 * while a real change marks the node and the static bIsEvvolorDirty flag. Stored text must read
 * back as bools and numbers regardless of culture. Because the flag is static, each test clears it
 * itself.
 */
using System.Collections.Generic;
using System.Globalization;
using JALVANEX_MiniJSON;
using Xunit;

public class EvvolorNodeTests
{
    private static EvvolorNode NewDictionary()
    {
        EvvolorNode node = new EvvolorNode();
        node.SetValue(new Dictionary<string, EvvolorNode>());
        return node;
    }

    [Fact]
    public void ProfileRoundTripsThroughJson()
    {
        EvvolorNode profile = NewDictionary();
        // The key was never added, so indexing a dictionary node must yield a settable node for a
        // new key.
        profile["name"].SetValue("Ann");
        profile["coins"].SetValue(250);
        EvvolorNode level = NewDictionary();
        level["stars"].SetValue(3);
        profile["levels"].SetValue(new List<EvvolorNode> { level, new EvvolorNode("bonus") });

        string json = Json.Serialize(profile.AsGenericDictionary());
        EvvolorNode loaded = EvvolorNode.CreateFromGenericDictionary((Dictionary<string, object>)Json.Deserialize(json));

        Assert.Equal("Ann", loaded["name"].AsString());
        Assert.Equal(250, loaded["coins"].AsInt());
        Assert.Equal(3, loaded["levels"].AsList()[0]["stars"].AsInt());
        Assert.Equal("bonus", loaded["levels"].AsList()[1].AsString());
        // Serializing the loaded tree again must give identical JSON, so key order and value forms
        // survive the round trip.
        Assert.Equal(json, Json.Serialize(loaded.AsGenericDictionary()));
    }

    [Fact]
    public void MarksDirtyOnlyWhenAValueChanges()
    {
        // The value is loaded as the text "5", so SetValue(5) below counts as no change; values
        // are compared by what they hold, not by their type.
        EvvolorNode loaded = EvvolorNode.CreateFromGenericDictionary(new Dictionary<string, object> { { "coins", "5" } });
        EvvolorNode coins = loaded["coins"];
        // The flag is cleared after loading, so only the SetValue calls below are measured.
        EvvolorNode.bIsEvvolorDirty = false;
        coins.SetValue(5);
        Assert.False(loaded.Dirty || coins.Dirty || EvvolorNode.bIsEvvolorDirty);

        coins.SetValue(6);
        Assert.True(coins.Dirty);
        Assert.True(EvvolorNode.bIsEvvolorDirty);
        // Reset because the flag is static and would carry into other tests.
        EvvolorNode.bIsEvvolorDirty = false;
    }

    [Fact]
    public void ReadsStoredTextAsBoolsAndNumbers()
    {
        Assert.False(new EvvolorNode("False").AsBool());
        Assert.False(new EvvolorNode("0").AsBool());
        Assert.False(new EvvolorNode("").AsBool());
        Assert.True(new EvvolorNode("True").AsBool());
        // Text that is not a number reads as 0.
        Assert.Equal(0, new EvvolorNode("lots").AsInt());

        CultureInfo before = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so "1.5" must be read and
        // written independently of culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, new EvvolorNode("1.5").AsFloat());
            Assert.Equal(1.5f, new EvvolorNode(1.5f).AsFloat());
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }
}
