/*
 * Checks MarkAndSweepDictionary, which keeps only the entries whose keys are listed and drops the
 * rest. It locates entries through an index callback; IndexOfKey supplies it by scanning
 * GetPairAtIndex. Make adds each key with its first character's code as the value.
 */
using System.Collections.Generic;
using Xunit;

public class IndexedDictionaryTests
{
    private static IndexedDictionary<string, int> Make(bool keepOrder, params string[] keys)
    {
        IndexedDictionary<string, int> dict = new IndexedDictionary<string, int>(keepOrder);
        foreach (string key in keys)
        {
            dict.Add(key, key[0]);
        }
        return dict;
    }

    private static int IndexOfKey(IndexedDictionary<string, int> dict, string key)
    {
        for (int i = 0; i < dict.Count; i++)
        {
            if (dict.GetPairAtIndex(i).Key == key)
            {
                return i;
            }
        }
        // Keys that are not present, such as "unknown" in the test, get -1, and the sweep must
        // skip them.
        return -1;
    }

    [Fact]
    public void MarkAndSweepKeepsOnlyEntriesStillListed()
    {
        IndexedDictionary<string, int> dict = Make(false, "a", "b", "c", "d", "e");
        // With keepOrder false, removals may reorder entries, so survivors are checked by key
        // rather than by position.
        IndexedDictionaryExtensions.MarkAndSweepDictionary(dict, new List<string> { "d", "b", "unknown" }, IndexOfKey);
        int value;
        Assert.Equal(2, dict.Count);
        Assert.True(dict.TryGetValue("b", out value));
        Assert.True(dict.TryGetValue("d", out value));

        // The marks are shared: a later sweep must not keep entries marked by this one.
        IndexedDictionary<string, int> next = Make(false, "x", "y");
        IndexedDictionaryExtensions.MarkAndSweepDictionary(next, new string[0], IndexOfKey);
        Assert.Equal(0, next.Count);
    }
}
