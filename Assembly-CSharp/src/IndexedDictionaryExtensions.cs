/*
 * Prunes an IndexedDictionary by mark and sweep. A MarkDictionary overload first resets the shared
 * static flags to the dictionary's size, then asks testFunc for each object's index and flags it.
 * MarkIndex can flag further indices after that. SweepDictionary then removes every unflagged
 * index. Because the flags and markedLength are static, one mark phase must be followed by its
 * sweep before another dictionary is marked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IndexedDictionaryExtensions {

    static List<bool> marked = new List<bool>();

	static int markedLength = 0;

    /// <summary>
    /// Clears every existing flag and grows the list to dictionaryCount. The list never shrinks, so
    /// markedLength, not marked.Count, bounds the sweep.
    /// </summary>
    static void ResetMarked(int dictionaryCount)
    {
		for(int i = 0; i < marked.Count; i++)
		{
			marked[i] = false;
		}
		for(int i = marked.Count; i < dictionaryCount; i++)
		{
			marked.Add(false);
		}
		
		markedLength = dictionaryCount;
    }

    public static void SweepDictionary<TKey, TValue>(IndexedDictionary<TKey, TValue> dictionary)
    {
        // Walks from markedLength-1 down to 0, so each removal happens at or above every index
        // still to be visited.
        for (int i = markedLength-1; i >= 0; i--)
        {
            if (!marked[i])
                dictionary.Remove(i);
        }
    }

	public delegate int GetIndexToMark<TKey, TValue, TObj>(IndexedDictionary<TKey, TValue> dictionary, TObj obj);

	public static void MarkDictionary<TKey, TValue, TObj>(IndexedDictionary<TKey, TValue> dictionary, List<TObj> list, GetIndexToMark<TKey, TValue, TObj> testFunc)
    {
        ResetMarked(dictionary.Count); // make sure the markers are up-to-date

        for (int i = 0; i < list.Count; i++)
        {
            int dictIndex = testFunc(dictionary, list[i]);
            // A negative result from testFunc means the object has no entry, so nothing is flagged
            // for it.
            if (dictIndex >= 0) // an element, 0 is the sentinel, but we don't want that to be removed
                marked[dictIndex] = true;
        }
    }

	public static void MarkDictionary<TKey, TValue, TObj>(IndexedDictionary<TKey, TValue> dictionary, TObj[] list, GetIndexToMark<TKey, TValue, TObj> testFunc)
    {
		ResetMarked(dictionary.Count); // make sure the markers are up-to-date
		
        for (int i = 0; i < list.Length; i++)
        {
            int dictIndex = testFunc(dictionary, list[i]);
            if (dictIndex >= 0) // an element, 0 is the sentinel, but we don't want that to be removed
                marked[dictIndex] = true;
        }
    }
    /// <summary>
    /// Only valid after a MarkDictionary call for the same dictionary, since only that resets and
    /// sizes the flags.
    /// </summary>
    public static void MarkIndex(int index)
    {
        marked[index] = true;
    }
	public static void MarkAndSweepDictionary<TKey, TValue, TObj>(IndexedDictionary<TKey, TValue> dictionary, List<TObj> list, GetIndexToMark<TKey, TValue, TObj> testFunc)
    {
        MarkDictionary(dictionary, list, testFunc);
        SweepDictionary(dictionary);
    }

	public static void MarkAndSweepDictionary<TKey, TValue, TObj>(IndexedDictionary<TKey, TValue> dictionary, TObj[] list, GetIndexToMark<TKey, TValue, TObj> testFunc)
    {
        MarkDictionary(dictionary, list, testFunc);
        SweepDictionary(dictionary);
    }


};
