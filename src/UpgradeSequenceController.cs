/*
 * Plays a timed gear-upgrade animation. PushRoutine collects six currency IDs from the screen info
 * and starts a coroutine that fills each gear slot with a tile, runs each tile's sequence, plays
 * sparks and greeble tweens, and shows a level-up banner. It then restores the roster hub and the
 * gear camera and closes itself. The fixed waits total 3.5 s plus 0.5 s per slot, so six slots
 * take 6.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class UpgradeSequenceController : UIScreen
{
    public const string prefabName = "frontEnd_upgradeSequence";

    [SerializeField]
    GameObject GearTilePrefab;

    [SerializeField]
    GameObject[] GearTileSlots;

    [SerializeField]
    FauxParticleSystem[] SparkingEffects;

    [SerializeField]
    GameObject BannerAttachRoot;

    [SerializeField]
    UITweenController ShowGreebleTween;

    [SerializeField]
    UITweenController HideGreebleTween;

    List<string> currencyIDs;

    /// <summary>
    /// The sparks start paused; the coroutine unpauses them mid-sequence.
    /// </summary>
    void Start()
    {
        foreach (FauxParticleSystem system in SparkingEffects)
        {
            system.isPaused = true;
        }
    }

    void Update()
    {
    }

    public override void Setup()
    {
        
    }

    /// <summary>
    /// Keys CURRENCY_ID_1 to _6 fill slots 0 to 5 in order. Each key adds an entry whether or not
    /// it was present, which keeps positions aligned with the slots.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {

        if (info != null)
        {
            string currency1 = info.TryGet<string>("CURRENCY_ID_1");
            string currency2 = info.TryGet<string>("CURRENCY_ID_2");
            string currency3 = info.TryGet<string>("CURRENCY_ID_3");
            string currency4 = info.TryGet<string>("CURRENCY_ID_4");
            string currency5 = info.TryGet<string>("CURRENCY_ID_5");
            string currency6 = info.TryGet<string>("CURRENCY_ID_6");
            currencyIDs = new List<string>();
            currencyIDs.Add(currency1);
            currencyIDs.Add(currency2);
            currencyIDs.Add(currency3);
            currencyIDs.Add(currency4);
            currencyIDs.Add(currency5);
            currencyIDs.Add(currency6);
        }

        // The coroutine starts before the base push is yielded, so the animation and the screen
        // push run together.
        StartGearSequence();

        yield return base.PushRoutine(info);
    }

    public void StartGearSequence()
    {
        StartCoroutine(UpgradeGearSequence());
    }

    IEnumerator UpgradeGearSequence()
    {
        FrontEndWrestlerController.Instance.ShowGearCam(false);

        List<UpgradeSequence_GearTile> gearScripts = new List<UpgradeSequence_GearTile>();
        // Walks the slots rather than the IDs; a slot past the end of currencyIDs, or any slot after
        // a push with null info, has no ID and keeps its tile unpopulated.
        for (int i = 0; i < GearTileSlots.Length; i++)
        {
            GameObject go = GearTileSlots[i].InstantiateAsChild(GearTilePrefab);
            go.transform.localPosition = Vector3.zero;
            gearScripts.Add(go.GetComponent<UpgradeSequence_GearTile>());
            // Slots 0, 2 and 4 are the left side and all others are the right side; the side is
            // passed to Populate.
            bool isRightSide = true;
            if (i == 0 || i == 2 || i == 4 )
            {
                isRightSide = false;
            }

            string currencyID = (currencyIDs != null && i < currencyIDs.Count) ? currencyIDs[i] : null;
            if (currencyID != null)
            {
                gearScripts[i].Populate(currencyID, isRightSide);
            }
            // Each tile appears 0.1 s after the previous one; the later loops stagger each tile's
            // start and VFX stop by 0.2 s.
            yield return new WaitForSeconds(0.1f);
        }

        for (int i = 0; i < gearScripts.Count; i++)
        {
            gearScripts[i].StartSequence();
            yield return new WaitForSeconds(0.2f);
        }

        ShowGreebleTween.Play();

        yield return new WaitForSeconds(0.5f);

        // Sparks are activated and unpaused 0.5 s after the greeble show tween starts.
        foreach (FauxParticleSystem system in SparkingEffects)
        {
            system.gameObject.SetActive(true);
            system.isPaused = false;
        }

        for (int i = 0; i < gearScripts.Count; i++)
        {
            gearScripts[i].StopVFX();
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.5f);

        HideGreebleTween.Play();

        // The objects stay active but are paused again, so the effects freeze instead of
        // disappearing.
        foreach (FauxParticleSystem system in SparkingEffects)
        {
            system.gameObject.SetActive(true);
            system.isPaused = true;
        }

        // The banner is given 2 s, and the 2.5 s wait that follows keeps the hub from returning
        // until after that.
        BannerController.CreateAndShowBanner(BannerAttachRoot, "!!LOC_GEARLEVELUP", 2f);

        yield return new WaitForSeconds(2.5f);

        //We are done. Show the Roster Hub back up
        RosterSuperstarHubController hub = UIManager.Instance.GetScreen<RosterSuperstarHubController>();
        // The hub tween, the camera restore and CloseScreen run in this order at the very end of
        // the sequence.
        hub.ShowFromUpgradeSeq.Play();

        //Move the 3D camera back to it's regular position
        FrontEndWrestlerController.Instance.ShowGearCam(true);


        CloseScreen();
    }
}
