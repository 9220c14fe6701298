/*
 * Runs the PVE sidebar screen, which shows a short list of map sidebar link buttons and can play a
 * hard-currency reward animation. Pushing the screen calls Init. Init fills the link list, starts
 * its sparkle, moves the sidebar depending on whether a fight club screen is open, and plays the
 * intro tween. Update ticks the link list every frame. Clicking the link records a reward amount
 * of 1, and closing the popup afterwards spawns the map-experience presentation for that amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using EnhancedUI.EnhancedScroller;

public class PVESidebarController : UIScreen
{
	public const string prefabName = "frontEnd_pve_sidebar";

	public SidebarLinkButton sidebarLinkButton;

	public GameObject sidebarLinkButtonPrefab;
	public GameObject SidebarLinkParent;
	public GameObject SidebarOffset;
	public GameObject isOffsetDetermined;
	[SerializeField] private GameObject MapExperience_prefab;

	private SidebarLinkButtonList linkButtonList = new SidebarLinkButtonList();
	public int sidebarLinkMaxCount = 3;
	public float sidebarSparkleDelay = 0.5f;

    public override void Setup()
    {
		// Hides the link button's own parent object, so the only links shown come from the
		// populated list.
		if (sidebarLinkButton.ButtonParent != null)
		{
			sidebarLinkButton.ButtonParent.SetActive(false);
		}
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		// Init runs before the base push routine, so the links and offset are in place before the
		// screen's push coroutine starts.
		Init ();
		return base.PushRoutine(info);
	}

	public void Init()
	{
		LoadSidebarLinkButtons ();
		UpdateOffset ();
		if (IntroTween)
		{
			IntroTween.Play();
		}
	}
	
	public override IEnumerator PopRoutine()
	{
		return base.PopRoutine();
	}

    public void Update()
    {
		UpdateSidebarLinks ();
	}

	void LoadSidebarLinkButtons()
	{
		// Builds up to sidebarLinkMaxCount (3 by default) buttons of every link type for the Map
		// location under SidebarLinkParent.
		linkButtonList.Populate(SidebarLinkLocation.Map, sidebarLinkButtonPrefab, SidebarLinkParent.transform, sidebarLinkMaxCount, null, SidebarLinkType.All);
		linkButtonList.ShowSparkle(sidebarSparkleDelay);
	}

	void UpdateSidebarLinks()
	{
		linkButtonList.Update();
    }

    public void UpdateOffset()
    {
		// Moves the sidebar 28 units down while a FightClubController screen is open, and back to
		// its origin otherwise.
		if (UIManager.Instance.TryGetScreen<FightClubController>() == null)
        {
			SidebarOffset.transform.localPosition = Vector3.zero;
        }
        else
        {
			SidebarOffset.transform.localPosition = new Vector3(0, -28, 0);
		}
	}

    /// <summary>
    /// Stays 0 until OnClickSidebarLink runs, so OnPopupClose before any click passes an amount of
    /// 0.
    /// </summary>
    int rewardAmount;

    public void OnClickSidebarLink()
    {
        sidebarLinkButton.OpenUriLink();
        rewardAmount = 1;
	}

    public void ResetLinkData()
    {
        if (sidebarLinkButton != null)
        {
            sidebarLinkButton.ForceDataReset();
        }
    }

    public void OnPopupClose() 
    {  
		CreateMapExpPresentation(rewardAmount); 
	}

    /// <summary>
    /// Does nothing when there is no TopMenuController. Otherwise it spawns the prefab under the
    /// top menu's map-experience node and aims it at the hard-currency widget's world position,
    /// with a start value of 0 and the given amount.
    /// </summary>
    public void CreateMapExpPresentation(int _amount)
    {
        var topMenu = TopMenuController.Instance;
        if (topMenu != null)
        {
            Vector3 stackWorldPos = topMenu.HardCurrencyTarget.transform.position;
            GameObject citem = topMenu.MapExperience_RootNode.InstantiateAsChild(MapExperience_prefab);
            MapExperienceController ctrRef = citem.GetComponent<MapExperienceController>();
            if (ctrRef != null)
            {
                ctrRef.Populate(0, _amount, MapExperienceController.RewardType.HardCurrency, stackWorldPos);
            }
        }
    }
}
