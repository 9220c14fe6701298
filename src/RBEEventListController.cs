/*
 * Shows the active ranked events as tiles under tileRoot and rebuilds the whole list on every push
 * and every refocus. Populate discards the old tiles, copies the manager's last event list, drops
 * inactive entries, orders the rest by priority and creates one tile per event.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The list of ranked events running now ("frontEnd_rbe_event_list"): one tile per active event;
/// a tile opens its event's details.
/// </summary>
public class RBEEventListController : UIScreen
{
    public const string prefabName = "frontEnd_rbe_event_list";

    public Transform tileRoot;
    public GameObject eventTilePrefab;

    private readonly List<GameObject> mTiles = new List<GameObject>();

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        Populate();
    }

    public override void OnFocus()
    {
        base.OnFocus();
        Populate();
    }

    private void Populate()
    {
        foreach (GameObject tile in mTiles)
        {
            if (tile != null)
            {
                Destroy(tile);
            }
        }
        mTiles.Clear();
        // Old tiles are removed before this check, so a missing root, prefab or manager leaves an
        // empty list rather than stale tiles.
        if (tileRoot == null || eventTilePrefab == null || !Singleton<RBEManager>.HasInstance)
        {
            return;
        }

        // Copied so the filter and the sort below never change the manager's own list.
        List<RBEEventData> events = new List<RBEEventData>(Singleton<RBEManager>.Instance.lastRBEEvents);
        events.RemoveAll(e => e == null || !e.IsActive);
        // Lower ListPriority comes first; List.Sort is not stable, so events with equal priority
        // may come in any order.
        events.Sort((a, b) => a.ListPriority.CompareTo(b.ListPriority));
        foreach (RBEEventData eventData in events)
        {
            GameObject go = tileRoot.InstantiateAsChild(eventTilePrefab);
            go.SetActive(true);
            RBEEventListTileScript script = go.GetComponent<RBEEventListTileScript>();
            // A prefab without the tile script still adds an unfilled tile to the list.
            if (script != null)
            {
                script.Populate(eventData);
            }
            mTiles.Add(go);
        }
    }
}
