using System.Collections.Generic;
using Xunit;

public class DictionarySafeExtensionsTests
{
    [Fact]
    public void ReadsValuesByPathThroughNestedDictionaries()
    {
        Dictionary<string, object> reply = new Dictionary<string, object>
        {
            { "from", new Dictionary<string, object> { { "id", 42L } } },
            { "name", "Ann" }
        };
        Assert.Equal("42", reply.SafeGetStringAtPath("from/id"));
        Assert.Equal("Ann", reply.SafeGetStringAtPath("name"));
    }

    [Fact]
    public void MissingKeysAndNullDictionariesGiveDefaults()
    {
        Dictionary<string, object> none = null;
        Dictionary<string, object> reply = new Dictionary<string, object> { { "from", "not a dictionary" } };
        Assert.Null(reply.SafeGet("missing"));
        Assert.Null(reply.SafeGet(null));
        Assert.Null(none.SafeGet("from"));
        Assert.Equal(0, new Dictionary<string, int>().SafeGet("score"));
        Assert.Equal("", none.SafeGetString("from"));
        Assert.Equal("", reply.SafeGetString("missing"));
        Assert.Equal("", reply.SafeGetStringAtPath("from/id"));
        Assert.Equal("", reply.SafeGetStringAtPath("to/id"));
    }
}
