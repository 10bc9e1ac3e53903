/*
 * Keeps a tree of values in which each node holds null, a string, a string-keyed map of child
 * nodes or a list of child nodes, and converts that tree to and from plain object graphs built
 * from Dictionary<string, object>, object[] and List<object>. Numbers and booleans are stored as
 * strings and parsed back by the As* readers, which return a default instead of failing when the
 * stored shape does not match. The setters call Mark, which flags both the node itself and a
 * static flag shared by all nodes, so one check can tell whether anything in any tree was set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


public class EvvolorNode
{
    /// <summary>
    /// Set by Mark and never cleared in this class; whoever consumes the change clears it.
    /// </summary>
    public bool Dirty = false;
    /// <summary>
    /// Shared by every node, so any set anywhere leaves it true until outside code resets it.
    /// </summary>
    public static bool bIsEvvolorDirty = false;

    public EvvolorNode ()
    {
        this.Value = null;
    }

    public EvvolorNode(string s)
    {
        this.Value = null;
        SetValue(s);
    }

    public EvvolorNode(int i)
    {
        this.Value = null;
        SetValue(i);
    }

    public EvvolorNode(float f)
    {
        this.Value = null;
        SetValue(f);
    }

    /// <summary>
    /// Only the setters and the CreateFrom builders assign it, and the readers below tell the four
    /// shapes apart by runtime type checks.
    /// </summary>
    public object Value { get; private set; }

    /// <summary>
    /// Reading a missing key on a map node creates an empty child, stores it and returns it, so
    /// chained reads such as node["a"]["b"] build the path. The insert does not call Mark. On a
    /// node that is not a map this returns null, and a further index on that result throws.
    /// </summary>
    public EvvolorNode this[string index]
    {
        get
        {
            EvvolorNode value = null;

            if (Value is Dictionary<string, EvvolorNode>)
            {
                Dictionary<string, EvvolorNode> dict = Value as Dictionary<string, EvvolorNode>;

                if (dict.ContainsKey(index))
                {
                    value = dict[index];
                }
                else
                {
                    value = new EvvolorNode();
                    dict[index] = value;
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Unlike the indexer, this never adds a key; a node that is not a map, or a missing key, gives
    /// false and a null node.
    /// </summary>
    public bool TryGetValue(string index, out EvvolorNode ret)
    {
        if (Value is Dictionary<string, EvvolorNode>)
        {
            Dictionary<string, EvvolorNode> dict = Value as Dictionary<string, EvvolorNode>;

            if (dict.TryGetValue(index, out ret))
            {
                return true;
            }
        }

        ret = null;

        return false;
    }

    public bool ContainsKey(string index)
    {
        if (Value is Dictionary<string, EvvolorNode>)
        {
            Dictionary<string, EvvolorNode> dict = Value as Dictionary<string, EvvolorNode>;
            return dict.ContainsKey(index);
        }

        return false;
    }

    public void DeleteKey(string key)
    {
        if (Value is Dictionary<string, EvvolorNode>)
        {
            Dictionary<string, EvvolorNode> dict = Value as Dictionary<string, EvvolorNode>;
            dict.Remove(key);
        }
    }

    /// <summary>
    /// Maps T to the matching As* reader and returns the result boxed as object. Any other T is
    /// logged and returns default(T), which is null for reference types and zero for value types.
    /// </summary>
    public object GetValue<T>()
    {
        if (Equals(typeof(T), typeof(int)))
        {
            return AsInt();
        }
        if (Equals(typeof(T), typeof(float)))
        {
            return AsFloat();
        }
        if (Equals(typeof(T), typeof(string)))
        {
            return AsString();
        }
        if (Equals(typeof(T), typeof(bool)))
        {
            return AsBool();
        }
        if (Equals(typeof(T), typeof(long)))
        {
            return AsLong();
        }
        if (Equals(typeof(T), typeof(List<EvvolorNode>)))
        {
            return AsList();
        }
        if (Equals(typeof(T), typeof(Dictionary<string, object>)))
        {
            return AsGenericDictionary();
        }
        if (Equals(typeof(T), typeof(Dictionary<string, EvvolorNode>)))
        {
            return AsDictionary();
        }

        Debug.LogError("EvvolorNode has been asked for unsupported value type: " + typeof(T));
        return default(T);     
    }

    /// <summary>
    /// Only a string value can be true. "0", "false" in any letter case and the empty string give
    /// false, while text such as "no" or "2" gives true. A null, map or list value gives false.
    /// </summary>
    public bool AsBool()
    {
        bool ret = false;

        if (Value is string)
        {
           string sval = Value as string;
        
           // ToLower uses the current culture.
           ret = "0" != sval && "false" != sval.ToLower() && String.Empty != sval;
        }

        return ret;
    }

    /// <summary>
    /// On a non-map node this returns a new empty dictionary that is not attached to the node, so
    /// adding to it changes nothing.
    /// </summary>
    public Dictionary<string, EvvolorNode> AsDictionary()
    {
        Dictionary<string, EvvolorNode> ret;

        if (Value is Dictionary<string, EvvolorNode>)
        {
           ret = Value as Dictionary<string, EvvolorNode>;
        }
        else
        {
           ret = new Dictionary<string, EvvolorNode>();
        }

        return ret;
    }

    /// <summary>
    /// Returns null when the node is not a list, and that null is how AsGenericDictionary and this
    /// method decide whether a child is a list. Each child is tried first as a map, then as a list,
    /// and otherwise becomes its string, with empty text for a null child. Nested lists come back
    /// as object[], not List&lt;object&gt;.
    /// </summary>
    public object[] AsGenericArray()
    {
        if (Value is List<EvvolorNode>)
        {
            List<EvvolorNode> nodeList = Value as List<EvvolorNode>;
            List<object> retList = new List<object>();

            foreach (EvvolorNode node in nodeList)
            {
                Dictionary<string, object> dict = node.AsGenericDictionary();
                if (dict != null)
                {
                    retList.Add(dict);
                    continue;
                }

                object[] list = node.AsGenericArray();
                if (list != null)
                {
                    retList.Add(list);
                    continue;
                }

                retList.Add(node.AsString());
            }

            return retList.ToArray();
        }

        return null;
    }

    /// <summary>
    /// Returns null unless the node is a map, and callers rely on that null to try the next shape.
    /// It recurses into children, so a map holding a list holding a map comes back as Dictionary,
    /// then object[], then Dictionary.
    /// </summary>
    public Dictionary<string, object> AsGenericDictionary()
    {
        Dictionary<string, object> retDict = null;

        if (Value is Dictionary<string, EvvolorNode>)
        {
            retDict = new Dictionary<string, object>();
            Dictionary<string, EvvolorNode> thisDict = AsDictionary();
            foreach (var x in thisDict)
            {
                Dictionary<string, object> dict = x.Value.AsGenericDictionary();
                if (dict != null)
                {
                    retDict[x.Key] = dict;
                    continue;
                }

                object[] list = x.Value.AsGenericArray();
                if (list != null)
                {
                    retDict[x.Key] = list;
                    continue;
                }

                retDict[x.Key] = x.Value.AsString();
            }
        }

        return retDict;
    }

    /// <summary>
    /// Elements that are object[] or Dictionary&lt;string, object&gt; recurse. Any other element is
    /// cast straight to string, so it must be a string or null. A List&lt;object&gt; element is not
    /// handled here and reaches that cast.
    /// </summary>
    public static EvvolorNode CreateFromGenericArray(object[] inList)
    {
        EvvolorNode node = new EvvolorNode();
        List<EvvolorNode> nodeList = new List<EvvolorNode>();

        foreach (object x in inList)
        {
            if (x is object[])
            {
                nodeList.Add(CreateFromGenericArray(x as object[]));
            }
            else if (x is Dictionary<string, object>)
            {
                nodeList.Add(CreateFromGenericDictionary(x as Dictionary<string, object>));
            }
            else
            {
                EvvolorNode n = new EvvolorNode();
                // Set directly, so leaves built here are not marked; only the returned list node
                // is, through SetValue.
                n.Value = (string)x;
                nodeList.Add(n);
            }
        }

        node.SetValue(nodeList);

        return node;
    }

    /// <summary>
    /// Same as CreateFromGenericArray but also accepts nested List&lt;object&gt;, as parsed JSON
    /// often produces.
    /// </summary>
    public static EvvolorNode CreateFromGenericList(List<object> inList)
    {
        EvvolorNode node = new EvvolorNode();
        List<EvvolorNode> nodeList = new List<EvvolorNode>();

        foreach (object x in inList)
        {
            if (x is object[])
            {
                nodeList.Add(CreateFromGenericArray(x as object[]));
            }
            else if (x is List<object>)
            {
                nodeList.Add(CreateFromGenericList(x as List<object>));
            }
            else if (x is Dictionary<string, object>)
            {
                nodeList.Add(CreateFromGenericDictionary(x as Dictionary<string, object>));
            }
            else
            {
                EvvolorNode n = new EvvolorNode();
                n.Value = (string)x;
                nodeList.Add(n);
            }
        }

        node.SetValue(nodeList);

        return node;
    }

    /// <summary>
    /// A Dictionary&lt;string, string&gt; child is first copied into a Dictionary&lt;string,
    /// object&gt; so the same recursion handles it. Leaf values must be strings or null because of
    /// the direct cast.
    /// </summary>
    public static EvvolorNode CreateFromGenericDictionary(Dictionary<string, object> inDict)
    {
        EvvolorNode node = new EvvolorNode();
        Dictionary<string, EvvolorNode> dict = new Dictionary<string, EvvolorNode>();

        foreach (var x in inDict)
        {
            if (x.Value is Dictionary<string, object> || x.Value is Dictionary<string, string>)
            {
                Dictionary<string, object> subDict = x.Value as Dictionary<string, object>;
                if (subDict == null)
                {
                    subDict = new Dictionary<string, object>();
                    foreach (var pair in x.Value as Dictionary<string, string>)
                    {
                        subDict[pair.Key] = pair.Value;
                    }
                }
                dict[x.Key] = CreateFromGenericDictionary(subDict);
            }
            else if (x.Value is object[])
            {
                dict[x.Key] = CreateFromGenericArray(x.Value as object[]);
            }
            else if (x.Value is List<object>)
            {
                dict[x.Key] = CreateFromGenericList(x.Value as List<object>);
            }
            else
            {
                EvvolorNode n = new EvvolorNode();
                n.Value = (string)x.Value;
                dict[x.Key] = n;
            }
        }

        // Assigned directly, so unlike the array and list builders this root is not marked dirty.
        node.Value = dict;

        return node;
    }

    /// <summary>
    /// Parses with the invariant culture, so "2.5" reads as 2.5 whatever the device locale. A
    /// failed parse or a value that is not a string gives 0.
    /// </summary>
    public float AsFloat()
    {
        float ret = 0;

        if (Value is string)
        {
           var sval = Value as string;

            Single.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture,
                out ret);
        }

        return ret;
    }

    /// <summary>
    /// Uses the current culture and integer style only, so "3.5" fails and gives 0. A map or list
    /// value gives 0 as well.
    /// </summary>
    public int AsInt()
    {
        int ret = 0;

        if (Value is string)
        {
           var sval = Value as string;

           Int32.TryParse(sval, out ret);
        }

        return ret;
    }

    public long AsLong()
    {
        long ret = 0;

        if (Value is string)
        {
           var sval = Value as string;

           long.TryParse(sval, out ret);
        }

        return ret;
    }

    /// <summary>
    /// Returns the node's own list, not a copy, so changes to it show up in the node without a
    /// Mark.
    /// </summary>
    public List<EvvolorNode> AsList()
    {
        List<EvvolorNode> ret = null;

        if (Value is List<EvvolorNode>)
        {
           ret = Value as List<EvvolorNode>;
        }

        return ret;
    }

    /// <summary>
    /// Empty text stands for null, map and list values alike, so ToString cannot tell them apart.
    /// </summary>
    public string AsString()
    {
        string ret = string.Empty;

        if (Value is string)
        {
            ret = Value as string;
        }

        return ret;
    }

    /// <summary>
    /// Marks only when the text actually changes or the previous value was not a string. For
    /// example, setting "5" over "5" leaves Dirty untouched, while setting "5" over a map or over
    /// null marks. A non-null old string compared with a null val counts as a change.
    /// </summary>
    public void SetValue(string val)
    {
        if (Value is string)
        {
            if ((Value as string).CompareTo(val) != 0)
            {
                Mark();
            }
        }
        else
        {
            Mark();
        }

        Value = val;
    }

    public void SetValue(int val)
    {
        SetValue(val.ToString());
    }

    public void SetValue(long val)
    {
        SetValue(val.ToString());
    }

    public void SetValue(float val)
    {
        // Invariant culture keeps the decimal point as '.', matching the parse in AsFloat.
        SetValue(val.ToString(CultureInfo.InvariantCulture));
    }

    public void SetValue(Dictionary<string, EvvolorNode> val)
    {
        Value = val;
        Mark();
    }

    public void SetValue(List<EvvolorNode> val)
    {
        Value = val;
        Mark();
    }

    /// <summary>
    /// Takes the other node's value by reference, so a map or list then belongs to both nodes and
    /// edits through either show in both.
    /// </summary>
    public void SetValue(EvvolorNode val)
    {
        Value = val.Value;
        Mark();
    }

    public void SetNull()
    {
        Value = null;
        Mark();
    }

    public override string ToString()
    {
        return AsString();
    }


    /// <summary>
    /// The only place the dirty flags are set.
    /// </summary>
    private void Mark()
    {
        Dirty = true;
        bIsEvvolorDirty = true;
    }
    public EvvolorNode(global::System.UIntPtr dummy) { }

}
