/*
 * Sets up the on-screen debug log list. It finds the list template under the given root and
 * initializes the shared infinite-list renderer with it. It then configures one column of 400x100
 * cells spaced 2 units apart and registers a select handler that only logs the item.
 */
using Avatar;
using System.Collections.Generic;
using UnityEngine;

public class LogLoopList : Singleton<LogLoopList>
{
    public void Init(GameObject _obj)
    {
        DebugMgr.Instance.Log("LoopListExample=?1", "AVATAR");
        GameObject listPrefab = _obj.transform.Find("Panel/ListContainer/List").gameObject;
        DebugMgr.Instance.Log("LoopListExample=>2", "AVATAR");
        DynamicInfinityListRenderer.Instance.Init(listPrefab, _obj);
        DynamicInfinityListRenderer.Instance.CellSize = new Vector2(400, 100);
        DynamicInfinityListRenderer.Instance.SpacingSize = new Vector2(0, 2);
        DynamicInfinityListRenderer.Instance.ColumnCount = 1;
        DynamicInfinityListRenderer.Instance.InitRendererList(OnSelectHandler, null);
    }

    private void OnSelectHandler(DynamicInfinityItem item)
    {
        DebugMgr.Instance.Log("on select " + item.ToString(), "AVATAR");
    }
}
