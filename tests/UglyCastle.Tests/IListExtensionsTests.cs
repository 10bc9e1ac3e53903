/*
 * Checks two IList extensions. Shuffle keeps the same items in a new order, and Shuffle(false)
 * never puts the last item first. RemoveNulls drops both null references and destroyed Unity
 * objects in either of its modes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class IListExtensionsTests : EngineTest
{
    [Fact]
    public void ShuffleReordersTheSameItems()
    {
        // A fixed seed makes the shuffled order differ reproducibly.
        UnityEngine.Random.seed = 7;
        List<int> list = Enumerable.Range(0, 10).ToList();
        list.Shuffle();
        Assert.NotEqual(Enumerable.Range(0, 10), list);
        Assert.Equal(Enumerable.Range(0, 10), list.OrderBy(i => i));
    }

    [Fact]
    public void ShuffleCanKeepTheLastItemFromComingFirst()
    {
        // Fifty runs, since a single run could pass by chance.
        for (int run = 0; run < 50; run++)
        {
            List<string> list = new List<string> { "a", "b", "c" };
            list.Shuffle(false);
            Assert.NotEqual("c", list[0]);
        }
    }

    [Fact]
    public void RemoveNullsAlsoRemovesDestroyedObjects()
    {
        GameObject a = new GameObject("a");
        GameObject b = new GameObject("b");
        GameObject gone = new GameObject("gone");
        // DestroyImmediate makes the object compare equal to null at once under Unity's equality,
        // while the reference still stays in the list.
        Object.DestroyImmediate(gone);
        // Both modes of RemoveNulls must give the same result.
        foreach (bool noalloc in new[] { true, false })
        {
            List<GameObject> list = new List<GameObject> { null, a, null, gone, b, null };
            list.RemoveNulls(noalloc);
            Assert.Equal(new[] { a, b }, list);
        }
    }
}
