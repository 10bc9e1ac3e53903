/*
 * Extension methods that shuffle a list in place and remove elements matching a predicate, either
 * through List.RemoveAll or by compacting the list without allocating.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class IListExtensions {
	/// <summary>
	/// Shuffles the element order of the specified list.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list, bool allowLastToFirst = true)
	{  
		int n = list.Count;
		// When the last element may not move to the first slot, a two-element list can only keep
		// its order, so lists with fewer than three elements are left untouched.
		if(!allowLastToFirst && n < 3)  
			return;

		for (int i = 0; i < n-1; i++) 
		{  
			// Integer Random.Range excludes its upper bound, so on the first pass with
			// allowLastToFirst false rnd falls in 0..n-2 and the last element cannot land at index
			// 0; the flag is then set to true so later passes use the full range.
			int rnd = UnityEngine.Random.Range(i, allowLastToFirst ? n : n-1);  
			T value = list[rnd];  
			list[rnd] = list[i];  
			list[i] = value;
			allowLastToFirst = true;
		}  
	}

	public static void RemoveNulls<T>(this List<T> list, bool noalloc = false)
	{
		// Besides a true null, this also removes items whose Equals(null) returns true.
		Predicate<T> func = delegate(T x) { return (x == null || x.Equals(null)); } ;
		list.RemoveMatchPredicate(func, noalloc);
	}

	public static void RemoveMatchPredicate<T>(this List<T> list, Predicate<T> func, bool noalloc = false)
	{

		if (noalloc)
		{
			var end = 0;
			for (var i = 0; i < list.Count; ++i)
			{
				// skip over every matching item in sequence; the next kept item
				// is shifted earlier in the list to the current end position
				for (; i < list.Count && func(list[i]); ++i)
					;

				// Hit the end, which will happen some time if any matches were found, so
				// adding this check here instead of in the internal "for-loop" to save
				// a single comparison
				if (i >= list.Count)
					break;

				// Kept items are copied down to position end in their original order; e.g. [a,
				// null, b] gives end 2, and RemoveRange drops the one leftover slot.
				list[end] = list[i];
				end++;
			}
			if(end < list.Count)
				list.RemoveRange(end, list.Count - end);
		}
		else
		{
			list.RemoveAll(func);
		}
	}
};
