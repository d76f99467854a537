using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UIGrid whose cells take the size of the widgets in them: each column is as wide as its widest
/// child and each row as tall as its tallest, plus padding. Children without a widget take the
/// grid's cell size.
/// </summary>
public class UIGridVariableSize : UIGrid
{
    public Vector2 padding = Vector2.zero;

    public override void Reposition()
    {
        List<Transform> list = GetChildList();
        bool horizontal = arrangement != Arrangement.Vertical;
        int perLine = maxPerLine > 0 ? maxPerLine : int.MaxValue;

        // Column widths and row heights, indexed by the cell each child falls in.
        List<float> widths = new List<float>();
        List<float> heights = new List<float>();
        for (int i = 0; i < list.Count; i++)
        {
            int column = horizontal ? i % perLine : i / perLine;
            int row = horizontal ? i / perLine : i % perLine;
            Vector2 size = SizeOf(list[i]);
            while (widths.Count <= column) widths.Add(0f);
            while (heights.Count <= row) heights.Add(0f);
            widths[column] = Mathf.Max(widths[column], size.x + padding.x);
            heights[row] = Mathf.Max(heights[row], size.y + padding.y);
        }

        for (int i = 0; i < list.Count; i++)
        {
            int column = horizontal ? i % perLine : i / perLine;
            int row = horizontal ? i / perLine : i % perLine;
            float x = 0f;
            float y = 0f;
            for (int c = 0; c < column; c++) x += widths[c];
            for (int r = 0; r < row; r++) y += heights[r];
            Vector3 position = list[i].localPosition;
            list[i].localPosition = new Vector3(x, -y, position.z);
        }

        if (onReposition != null)
        {
            onReposition();
        }
    }

    private Vector2 SizeOf(Transform child)
    {
        UIWidget widget = child.GetComponent<UIWidget>();
        if (widget != null)
        {
            return new Vector2(widget.width * child.localScale.x, widget.height * child.localScale.y);
        }
        return new Vector2(cellWidth, cellHeight);
    }
}
