/*
 * Returns the player from another scene to the front end and reopens a chosen screen. To creates
 * one persistent object that runs DoToUIScreen. The coroutine fades to black and loads the front
 * end. It holds the loading screen with SetLock(true) until the main menu is populated or 3
 * seconds pass. It then starts the deep link jump chosen by returnLoc and waits for it to end.
 * Last, it unlocks the loading screen and destroys itself.
 */
using System.Collections;
using MisaFen;
using UnityEngine;

public class GotoFrontEnd : MonoBehaviour
{

	// Maximum time to wait for the frontend to be populated
	public const float populatedWaitDelay = 3.0f;

	private static GotoFrontEnd mInstance;

	public static void To(SceneFlowManager.ReturnLocation returnLoc)
	{
		// Calls made while a transition runs are ignored; once the object is destroyed Unity
		// compares it equal to null, so a later call starts a new one.
		if(mInstance == null)
		{
			GameObject go = new GameObject("_GotoFrontEnd");
			mInstance = go.AddComponent<GotoFrontEnd>();
			mInstance.StartCoroutine(mInstance.DoToUIScreen(returnLoc));
		}
	}

	private void Awake()
	{
		// Keeps the object and its running coroutine alive through the front end scene load.
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator DoToUIScreen(SceneFlowManager.ReturnLocation returnLoc)
	{

		// Show black fade first
		bool isFading = true;
		Singleton<ScreenFadeController>.Instance.ShowBlackFade(()=>
		{
			isFading = false;
		}, false);

		// Wait for black fade animation to complete
		while(isFading)
		{
			yield return null;
		}

		// Load frontend scene and wait for its finish
		LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
		// The loading screen and main menu come from the newly loaded scene, so each is polled
		// once a frame until it exists.
		while(!Singleton<LoadingScreenController>.HasInstance)
		{
			yield return null;
		}
		// While locked, the loading screen's display coroutine waits before it can finish and hand
		// off, so it stays up while the deep link is set.
		Singleton<LoadingScreenController>.Instance.SetLock(true);
		while(!Singleton<MainMenuController>.HasInstance)
		{
			yield return null;
		}

		// Wait for frontend populated or certain time
		float _t = 0.0f;
		// Time is summed from deltaTime, so at 60 frames a second the 3 second limit ends the wait
		// after about 180 frames even if the menu never reports populated.
		while(!Singleton<MainMenuController>.Instance.isPopulated && _t < populatedWaitDelay)
		{
			_t += Time.deltaTime;
			yield return null;
		}

		// Set deeplinkjump
		switch(returnLoc)
		{
		case SceneFlowManager.ReturnLocation.FightMenu:
			// The league of the last active quest, looked up at the player's difficulty, is passed
			// on only when that quest is found.
			string lastQuestID = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest;
			QuestData lastQuest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(lastQuestID,
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			if(lastQuest != null)
			{
				Singleton<DeepLinkManager>.Instance.SetLeagueToOpen(lastQuest.League);
			}
			LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightMenu);
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		case SceneFlowManager.ReturnLocation.FightCardHub:
			string lastQuestID_B = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest;
			QuestData lastQuest_B = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(lastQuestID_B,
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			// A missing quest or league sends an empty league ID along with the quest ID.
			Singleton<DeepLinkManager>.Instance.JumpToPvELeague((lastQuest_B == null || lastQuest_B.League == null) ? string.Empty : lastQuest_B.League.ID, lastQuestID_B, -1);
			LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightCardHub);
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		// Pvp starts the jump without setting a jump location, while PvpPreMatch sets one.
		case SceneFlowManager.ReturnLocation.Pvp:
			Singleton<DeepLinkManager>.Instance.JumpToPvPTournament();
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		case SceneFlowManager.ReturnLocation.PvpPreMatch:
			Singleton<DeepLinkManager>.Instance.JumpToPvPTournament();
			LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.PvpPreMatch);
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		case SceneFlowManager.ReturnLocation.FactionFeud:
			LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FactionFeud);
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		case SceneFlowManager.ReturnLocation.FactionFeudPrep:
			LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FactionFeudPrep);
			Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(true);
			break;
		}

		// Wait until all deeplinkjump is done
		while(Singleton<DeepLinkManager>.Instance.JumpActive)
		{
			yield return null;
		}

		// Unlock LoadingScreenController
		if(Singleton<LoadingScreenController>.HasInstance)
		{
			Singleton<LoadingScreenController>.Instance.SetLock(false);
		}

		// Destroying the object ends this coroutine and lets To create a new one next time.
		Destroy(gameObject);
	}
}
