/*
 * Keeps a dictionary from each key to a position, next to a list of key-value pairs. A lookup goes
 * through the position, and walking by index reads the list. Every method keeps each key's stored
 * position equal to its place in the list.
 */
using System.Collections.Generic;

/// <summary>
/// A dictionary whose entries also have positions, so they can be walked and removed by index.
/// Removal swaps the last entry into the hole unless KeepOrder is set.
/// </summary>
public class IndexedDictionary<TKey, TValue>
{
    public IndexedDictionary() : this(false)
    { }

    public IndexedDictionary(bool keepOrder)
    {
        this.m_dict = new Dictionary<TKey, int>();
        this.m_pairList = new List<KeyValuePair<TKey, TValue>>();
        this.KeepOrder = keepOrder;
    }

    public bool KeepOrder { get; set; }

    public int Count { get { return m_pairList.Count; } }

    public void Add(TKey key, TValue value)
    {
        // A duplicate key makes Dictionary.Add throw before the list grows, so the two stay in
        // step.
        m_dict.Add(key, m_pairList.Count);
        m_pairList.Add(new KeyValuePair<TKey, TValue>(key, value));
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        int index;
        if (m_dict.TryGetValue(key, out index))
        {
            value = m_pairList[index].Value;
            return true;
        }
        value = default(TValue);
        return false;
    }

    public KeyValuePair<TKey, TValue> GetPairAtIndex(int index)
    {
        return m_pairList[index];
    }

    public void Remove(int index)
    {
        m_dict.Remove(m_pairList[index].Key);
        if (KeepOrder)
        {
            m_pairList.RemoveAt(index);
            // Ordered removal shifts later entries down, so each of their positions is rewritten.
            // Removing index 1 of A,B,C,D leaves A,C,D, with C at 1 and D at 2.
            for (int reindex = index; reindex < m_pairList.Count; reindex++)
                m_dict[m_pairList[reindex].Key] = reindex;
        }
        else
        {
            int indexOfLast = m_pairList.Count - 1;
            if (indexOfLast != index)
            {
                // Unordered removal moves the last pair into the hole, in constant time. Removing
                // index 1 of A,B,C,D leaves A,D,C, with D at 1.
                m_pairList[index] = m_pairList[indexOfLast];
                m_dict[m_pairList[index].Key] = index;
            }
            m_pairList.RemoveAt(indexOfLast);
        }
    }

    private Dictionary<TKey, int> m_dict;
    private List<KeyValuePair<TKey, TValue>> m_pairList;
}
