/*
 * A set that also gives every item a position: m_dict maps each item to its index in m_itemList.
 * Add appends to the list and records the index. Removal deletes the dictionary entry, then either
 * moves the last item into the gap in O(1) or, with KeepOrder, shifts later items down and
 * reindexes them. Lookups by value go through the dictionary and lookups by position through the
 * list. Enumeration follows list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Indexed hash set.
/// ^ unity 3.5 doesn't do nested generic types -_-
/// uses a dictionary for fast lookup by item value.  the item is the key, its index in the item list is the value
///   can remove items in O(1) constant time by swapping in the last item.
///     
///   Currently ICollection, but wblocks is built for IList, which is just an extra IndexOf(item) function.
///     If we need to go to IList too, a copy&paste should be fine.
/// </summary>
[System.Serializable]
public partial class IndexedHashSet<TItem> : ICollection<TItem>
{
    #region public

    public IndexedHashSet() : this(DEFAULT_SIZE)
    { }

    public IndexedHashSet(IEnumerable<TItem> other) : this(other, EqualityComparer<TItem>.Default, DEFAULT_KEEPORDER)
    { }

    public IndexedHashSet(IEqualityComparer<TItem> eqComp) : this(DEFAULT_SIZE, eqComp, DEFAULT_KEEPORDER)
    { }

    public IndexedHashSet(IEnumerable<TItem> other, IEqualityComparer<TItem> eqComp) : this(other, eqComp, DEFAULT_KEEPORDER)
    { }

    /// <summary>
    /// Starts at DEFAULT_SIZE capacity rather than the size of other; duplicates in other are
    /// dropped by Add.
    /// </summary>
    public IndexedHashSet(IEnumerable<TItem> other, IEqualityComparer<TItem> eqComp, bool keepOrder)
    {
        this.m_dict = new Dictionary<TItem, int>(DEFAULT_SIZE, eqComp);
        this.m_itemList = new List<TItem>(DEFAULT_SIZE);
        this.KeepOrder = keepOrder;

        foreach (var item in other)
            Add(item);
    }

    public IndexedHashSet(int capacity) : this(capacity, EqualityComparer<TItem>.Default, DEFAULT_KEEPORDER)
    { }

    public IndexedHashSet(int capacity, IEqualityComparer<TItem> eqComp, bool keepOrder)
    {
        this.m_dict = new Dictionary<TItem, int>(capacity, eqComp);
        this.m_itemList = new List<TItem>(capacity);
        this.KeepOrder = keepOrder;
    }
    #endregion public

    #region explicit
    void ICollection<TItem>.Add(TItem item)
    {
        Add(item);
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion

    #region utility

    /// <summary>
    /// Chooses the removal strategy: true keeps insertion order at O(n) cost, false swaps the last
    /// item in at O(1). It can be changed at any time, because both strategies keep every stored
    /// index correct.
    /// </summary>
    public bool KeepOrder { get; set; }

    public TItem GetItemAtIndex(int index)
    {
        if (index < 0 || index > Count)
            throw new System.ArgumentOutOfRangeException("index");
        return m_itemList[index];
    }

    public void Remove(int index)
    {
        if (index < 0 || index > Count)
            throw new System.ArgumentOutOfRangeException("index");

        TItem item = m_itemList[index];
        RemoveNoCheck(index, item);
    }

    /// <summary>
    /// Positions change when other items are removed, so an index obtained here is only valid until
    /// the next removal.
    /// </summary>
    public int IndexOf(TItem item)
    {
        int index;
        if (m_dict.TryGetValue(item, out index))
            return index;
        return -1;
    }

    /// <summary>
    /// The caller must pass an index together with the item stored there. The dictionary entry is
    /// dropped first, so the reindexing below never touches the removed item.
    /// </summary>
    private void RemoveNoCheck(int index, TItem item)
    {
        m_dict.Remove(item);

        // move last item to fill the removed slot,unless the removed slot is already at the end
        if (KeepOrder)
        {
            // need to keep its order, so shift later items (no holes, this is slow too!)
            m_itemList.RemoveAt(index);
            // Every later item moved down one slot. E.g. removing index 1 from [a,b,c,d] gives
            // [a,c,d], and c and d are reset to 1 and 2.
            for (int reindex = index; reindex < m_itemList.Count; reindex++)
                m_dict[m_itemList[reindex]] = reindex;

        }
        else
        {
            // E.g. removing index 1 from [a,b,c,d] copies d into slot 1, sets its index to 1 and
            // drops the last slot, giving [a,d,c]. When the removed item is already last, only the
            // final RemoveAt runs.
            int indexOfLast = m_itemList.Count - 1;
            if (indexOfLast != index)
            {
                TItem lastItem = m_itemList[indexOfLast];
                m_itemList[index] = lastItem;
                m_dict[lastItem] = index;
            }
            m_itemList.RemoveAt(indexOfLast);
        }
    }

    /// <summary>
    /// A duplicate under the set's comparer returns false and changes nothing. A new item's index
    /// is the count before appending.
    /// </summary>
    public bool Add(TItem item)
    {
        if (Contains(item))
            return false;

        m_dict.Add(item, m_itemList.Count);
        m_itemList.Add(item);

        return true;
    }

    public int Count { get { return m_itemList.Count; } }

    public bool IsReadOnly { get { return false; } }

    public void Clear()
    {
        m_dict.Clear();
        m_itemList.Clear();
    }

    public bool Contains(TItem item)
    {
        return m_dict.ContainsKey(item);
    }

    public void CopyTo(TItem[] array, int arrayIndex)
    {
        // just call the one on m_List  
        m_itemList.CopyTo(array, arrayIndex);
    }

    public bool Remove(TItem item)
    {
        int index;
        if (m_dict.TryGetValue(item, out index))
        {
            RemoveNoCheck(index, item);
            return true;
        }
        return false;
    }


    /// <summary>
    /// Reads the live list by index, with no check for changes made during enumeration.
    /// </summary>
    public IEnumerator<TItem> GetEnumerator()
    {
        for (int i = 0; i < m_itemList.Count; ++i)
            yield return m_itemList[i]; // just return the items until we're done
    }
    #endregion

    /// <summary>
    /// Both collections must change together so that m_dict[m_itemList[i]] == i holds for every i.
    /// </summary>
    private Dictionary<TItem, int> m_dict;
    private List<TItem> m_itemList;

    private const int DEFAULT_SIZE = 10;    // items to allocate
    private const bool DEFAULT_KEEPORDER = false;
}
