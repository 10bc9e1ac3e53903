/*
 * Checks IndexedHashSet removal. By default, removing an item moves the last item into the freed
 * slot and updates that item's index. With keepOrder true, later items shift down by one and all
 * their indexes follow.
 */
using System.Collections.Generic;
using Xunit;

public class IndexedHashSetTests
{
    [Fact]
    public void RemovingMovesTheLastItemIntoTheHole()
    {
        IndexedHashSet<string> set = new IndexedHashSet<string>(new[] { "a", "b", "c", "d" });
        // Adding an item already present returns false and changes nothing.
        Assert.False(set.Add("b"));
        Assert.True(set.Remove("b"));
        // "b" sat at index 1, and "d" from the end fills the hole.
        Assert.Equal(new[] { "a", "d", "c" }, set);
        Assert.Equal(1, set.IndexOf("d"));
        Assert.Equal(-1, set.IndexOf("b"));

        // Removal by index: "a" goes, and "c", now last, moves into slot 0.
        set.Remove(0);
        Assert.Equal(new[] { "c", "d" }, set);
        Assert.Equal(0, set.IndexOf("c"));
    }

    [Fact]
    public void KeepOrderShiftsLaterItemsAndTheirIndexes()
    {
        IndexedHashSet<string> set = new IndexedHashSet<string>(new[] { "a", "b", "c", "d" }, EqualityComparer<string>.Default, true);
        set.Remove("b");
        Assert.Equal(new[] { "a", "c", "d" }, set);
        // Order kept: "d" drops from index 3 to 2.
        Assert.Equal(2, set.IndexOf("d"));
    }
}
