// Stand-in for NGUI 2.x's UIGrid and UITable: a grid puts its children in fixed-size cells, a table
// lines its children up by the size of their widgets and then calls onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    private void Start()
    {
        Reposition();
    }

    /// <summary>The grid's children in order, active or not.</summary>
    public List<Transform> GetGridObjects()
    {
        var children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }
        return children;
    }

    /// <summary>Places the children cell by cell, going to the next line after maxPerLine (0: one line); each keeps its z.</summary>
    public void Reposition()
    {
        int x = 0;
        int y = 0;
        foreach (Transform child in GetGridObjects())
        {
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                y++;
            }
        }
    }
}

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding = Vector2.zero;
    public OnReposition onReposition;

    private void Start()
    {
        Reposition();
    }

    /// <summary>
    /// Lines the active children up left to right and top to bottom, columns to a row (0: one row),
    /// each column as wide and each row as tall as its largest child plus padding, then calls
    /// onReposition.
    /// </summary>
    public void Reposition()
    {
        var children = new List<Transform>();
        var bounds = new List<Rect>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeInHierarchy)
            {
                children.Add(child);
                bounds.Add(ChildBounds(child));
            }
        }
        int perRow = columns > 0 ? columns : Mathf.Max(1, children.Count);
        var widths = new float[perRow];
        var heights = new float[(children.Count + perRow - 1) / perRow];
        for (int i = 0; i < children.Count; i++)
        {
            widths[i % perRow] = Mathf.Max(widths[i % perRow], bounds[i].width);
            heights[i / perRow] = Mathf.Max(heights[i / perRow], bounds[i].height);
        }
        float y = 0f;
        for (int row = 0; row < heights.Length; row++)
        {
            float x = 0f;
            for (int column = 0; column < perRow && row * perRow + column < children.Count; column++)
            {
                int i = row * perRow + column;
                Vector3 pos = children[i].localPosition;
                children[i].localPosition = new Vector3(x + padding.x - bounds[i].xMin, -y - padding.y - bounds[i].yMax, pos.z);
                x += widths[column] + padding.x * 2f;
            }
            y += heights[row] + padding.y * 2f;
        }
        if (onReposition != null)
        {
            onReposition();
        }
    }

    /// <summary>The rect the child's active widgets cover, in the table's space, relative to the child's position.</summary>
    private Rect ChildBounds(Transform child)
    {
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        bool any = false;
        foreach (UIWidget widget in child.GetComponentsInChildren<UIWidget>())
        {
            foreach (Vector3 corner in widget.WorldCorners())
            {
                Vector3 p = transform.InverseTransformPoint(corner) - child.localPosition;
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        }
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
}
