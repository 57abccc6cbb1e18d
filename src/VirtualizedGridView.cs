/*
 * Shows a list of cells under a content root by index. The screen gives the count, and the grid
 * makes one cell per index from the prefab (or from the one prefabForIndex picks for that index),
 * activates it and has bind fill it with the data at that index. Every cell of the count counts
 * as visible: the content root holds them all, in index order, so there is no window to move and
 * ScrollToIndex finds its cell already bound. A cell that leaves the count goes through clear and
 * waits, inactive, to be bound again for any index that wants its prefab. For example, a count
 * of 5 after 3 binds the three cells again for indices 0 to 2 and makes two cells for 3 and 4; a
 * count of 2 after that clears the cells of 2 to 4 and keeps them for later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VirtualizedGridView : MonoBehaviour
{
    private ScrollRect scrollRect;
    private GameObject contentRoot;
    private GameObject cellPrefab;
    private Action<GameObject, int> bindCell;
    private Func<int, GameObject> prefabForIndex;
    private Action<GameObject> clearCell;

    private int itemCount;
    /// <summary>
    /// The cell shown for each index below itemCount.
    /// </summary>
    private readonly List<GameObject> cells = new List<GameObject>();
    /// <summary>
    /// The prefab each cell was made from, for its reuse.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> prefabOfCell = new Dictionary<GameObject, GameObject>();
    private readonly List<GameObject> spareCells = new List<GameObject>();

    /// <summary>
    /// Called on every access with the same arguments; it only takes them in and keeps the cells.
    /// A null prefabForIndex gives every index the prefab. columnCount is how many cells a row
    /// holds, -1 for what the content's layout says; cells are not placed one by one here, so it
    /// changes no cell.
    /// </summary>
    public void Initialize(ScrollRect scrollRect, GameObject contentRoot, GameObject cellPrefab, Action<GameObject, int> bindCell, Func<int, GameObject> prefabForIndex, Action<GameObject> clearCell, int columnCount = -1)
    {
        this.scrollRect = scrollRect;
        this.contentRoot = contentRoot;
        this.cellPrefab = cellPrefab;
        this.bindCell = bindCell;
        this.prefabForIndex = prefabForIndex;
        this.clearCell = clearCell;
    }

    /// <summary>
    /// Binds every index below itemCount again, so changed data shows; resetScroll also scrolls
    /// back to the start.
    /// </summary>
    public void SetItemCount(int itemCount, bool resetScroll = false)
    {
        this.itemCount = Mathf.Max(0, itemCount);

        while (cells.Count > this.itemCount)
        {
            ReleaseCell(cells[cells.Count - 1]);
            cells.RemoveAt(cells.Count - 1);
        }

        for (int i = 0; i < this.itemCount; i++)
        {
            GameObject prefab = GetPrefab(i);
            if (i < cells.Count && (cells[i] == null || prefabOfCell[cells[i]] != prefab))
            {
                ReleaseCell(cells[i]);
                cells[i] = null;
            }

            if (i == cells.Count)
            {
                cells.Add(null);
            }

            if (cells[i] == null)
            {
                cells[i] = TakeCell(prefab);
            }

            cells[i].transform.SetAsLastSibling();
        }

        RefreshAllVisibleCells();

        if (resetScroll)
        {
            ScrollToStart();
        }
    }

    /// <summary>
    /// Clears every cell and empties the grid. With destroyCells false the cells wait, inactive,
    /// for the next SetItemCount.
    /// </summary>
    public void ClearItems(bool destroyCells = true)
    {
        foreach (GameObject cell in cells)
        {
            ReleaseCell(cell);
        }

        cells.Clear();
        itemCount = 0;

        if (destroyCells)
        {
            foreach (GameObject cell in spareCells)
            {
                prefabOfCell.Remove(cell);
                Destroy(cell);
            }

            spareCells.Clear();
        }
    }

    /// <summary>
    /// Scrolls to the top left, where the first cell is.
    /// </summary>
    public void ScrollToStart()
    {
        if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            scrollRect.horizontalNormalizedPosition = 0f;
        }
    }

    /// <summary>
    /// Binds the cell of that index again, so it shows the current data when the call returns; an
    /// index outside the count does nothing.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        if (index >= 0 && index < cells.Count)
        {
            BindCell(index);
        }
    }

    public void RefreshAllVisibleCells()
    {
        for (int i = 0; i < cells.Count; i++)
        {
            BindCell(i);
        }
    }

    public void RefreshVisibleCells()
    {
        RefreshAllVisibleCells();
    }

    /// <summary>
    /// Gives each active cell with its data index, in index order.
    /// </summary>
    public void ForEachVisibleCell(Action<GameObject, int> action)
    {
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i] != null && cells[i].activeSelf)
            {
                action(cells[i], i);
            }
        }
    }

    private GameObject GetPrefab(int index)
    {
        GameObject prefab = prefabForIndex != null ? prefabForIndex(index) : null;
        return prefab != null ? prefab : cellPrefab;
    }

    /// <summary>
    /// The bind may deactivate a cell it has nothing to show in, so the cell is activated first.
    /// </summary>
    private void BindCell(int index)
    {
        GameObject cell = cells[index];
        if (cell == null)
        {
            return;
        }

        cell.SetActive(true);
        if (bindCell != null)
        {
            bindCell(cell, index);
        }
    }

    private GameObject TakeCell(GameObject prefab)
    {
        GameObject cell = spareCells.Find(spare => spare != null && prefabOfCell[spare] == prefab);
        if (cell != null)
        {
            spareCells.Remove(cell);
            return cell;
        }

        cell = Instantiate(prefab, contentRoot.transform);
        prefabOfCell[cell] = prefab;
        return cell;
    }

    private void ReleaseCell(GameObject cell)
    {
        if (cell == null)
        {
            return;
        }

        if (clearCell != null)
        {
            clearCell(cell);
        }

        cell.SetActive(false);
        spareCells.Add(cell);
    }
}
