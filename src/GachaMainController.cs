using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// The loot (gacha) main screen ("frontEnd_gacha_main"): one tile per loot event running now (and
/// the upcoming ones in the preview window); tapping a tile opens its details through
/// RedirectToGacha.
/// </summary>
public class GachaMainController : UIScreen
{
    public const string prefabName = "frontEnd_gacha_main";

    public Transform tileRoot;
    public GameObject gachaTilePrefab;

    private readonly List<GameObject> mTiles = new List<GameObject>();

    /// <summary>
    /// The loot events the player can see; with includeUpcoming also those about to start.
    /// </summary>
    public static List<GachaEventStatus> GetAvailableLootEvents(bool includeUpcoming)
    {
        List<GachaEventStatus> events = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetCurrentEvents();
        if (!includeUpcoming)
        {
            events.RemoveAll(e => !e.Active);
        }
        return events;
    }

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        PopulateTiles();
    }

    private void PopulateTiles()
    {
        foreach (GameObject tile in mTiles)
        {
            if (tile != null)
            {
                Destroy(tile);
            }
        }
        mTiles.Clear();
        if (tileRoot == null || gachaTilePrefab == null)
        {
            return;
        }

        foreach (GachaEventStatus status in GetAvailableLootEvents(true))
        {
            GameObject go = tileRoot.InstantiateAsChild(gachaTilePrefab);
            go.SetActive(true);
            GachaTileData data = new GachaTileData();
            data.eventStatus = status;
            data.isNew = status.IsNew();
            data.onClick += OnClickTile;
            GachaTileScript script = go.GetComponent<GachaTileScript>();
            if (script != null)
            {
                script.Populate(data);
            }
            mTiles.Add(go);
        }
    }

    private void OnClickTile(GachaTileData data)
    {
        if (data == null || data.eventStatus == null || !data.eventStatus.Active)
        {
            return;
        }
        new RedirectToGacha(data.eventStatus.Event.ID, data.eventStatus).Go();
    }
}
