// Stand-in for the DynamicInfinityList UI plug-in (DynamicInfinityListRenderer, DynamicInfinityItem): a recycling list view showing a data list's rows in a pool of item copies.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>One pooled row: the index and data it shows now.</summary>
public class DynamicInfinityItem : MonoBehaviour
{
    public int Index { get; private set; } = -1;
    public object Data { get; private set; }
    internal Action<DynamicInfinityItem> onSelect, onUpdate;

    internal void SetData(int index, object data)
    {
        Index = index;
        Data = data;
        gameObject.SetActive(data != null);
        if (data != null) onUpdate?.Invoke(this);
    }

    public void OnSelect() { onSelect?.Invoke(this); }
    public override string ToString() => "DynamicInfinityItem " + Index + ": " + Data;
}

public class DynamicInfinityListRenderer
{
    public static DynamicInfinityListRenderer Instance { get; } = new DynamicInfinityListRenderer();

    public Vector2 CellSize = new Vector2(100, 100);
    public Vector2 SpacingSize;
    public int ColumnCount = 1;

    private GameObject template, root;
    private IList data;
    private readonly List<DynamicInfinityItem> items = new List<DynamicInfinityItem>();
    private int shownFirstRow = -1, shownCount = -1;

    private float RowHeight => Math.Max(1f, CellSize.y + SpacingSize.y);
    private Transform Content => template.transform.parent;

    /// <summary>The item template (hidden; copies are made beside it) and the list's root.</summary>
    public void Init(GameObject itemTemplate, GameObject root)
    {
        template = itemTemplate;
        this.root = root;
        items.Clear();
    }

    /// <summary>Makes as many items as the root's height shows rows, plus one, per column.</summary>
    public void InitRendererList(Action<DynamicInfinityItem> onSelect, Action<DynamicInfinityItem> onUpdate)
    {
        foreach (var old in items) if (old != null) UnityEngine.Object.Destroy(old.gameObject);
        items.Clear();
        template.SetActive(false);
        float height = root.transform is RectTransform rt && rt.rect.height > 0 ? rt.rect.height : Screen.height;
        int count = (Mathf.CeilToInt(height / RowHeight) + 1) * Math.Max(1, ColumnCount);
        for (int i = 0; i < count; i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(template, Content);
            go.name = template.name + i;
            var item = go.GetComponent<DynamicInfinityItem>() ?? go.AddComponent<DynamicInfinityItem>();
            item.onSelect = onSelect;
            item.onUpdate = onUpdate;
            var button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            button.onClick.AddListener(item.OnSelect);
            items.Add(item);
        }
        Refresh();
    }

    public void SetDataProvider(IList data)
    {
        this.data = data;
        Refresh();
    }

    /// <summary>Rebinds the pool when the content has scrolled to another row or the data's size changed.</summary>
    public void Update()
    {
        if (template == null || items.Count == 0) return;
        if (FirstRow() != shownFirstRow || (data?.Count ?? 0) != shownCount) Refresh();
    }

    private int FirstRow() => Content is RectTransform c ? Math.Max(0, Mathf.FloorToInt(c.anchoredPosition.y / RowHeight)) : 0;

    private void Refresh()
    {
        if (template == null) return;
        shownFirstRow = FirstRow();
        shownCount = data?.Count ?? 0;
        int columns = Math.Max(1, ColumnCount);
        for (int k = 0; k < items.Count; k++)
        {
            int index = shownFirstRow * columns + k;
            items[k].transform.localPosition = new Vector3(index % columns * (CellSize.x + SpacingSize.x), -(index / columns) * RowHeight, 0);
            items[k].SetData(index, index < shownCount ? data[index] : null);
        }
    }
}
