/*
 * Drives the two on-screen fighters and the style camera during a battle. It spawns the arena,
 * streams ability, strike, leaf-node, generic, idle and victory clips into each Animator's
 * override controller, and writes the Animator parameters that the state machines branch on:
 * player, turn, size, tier, character type and combo variation. Fight flow calls PlayWrestlerAnims
 * or PlayTagSwitch to fire triggers on the attacker, the defender and the camera align node
 * together, and SetupCharacterPropObject spawns props onto bones for the current move. Wrestlers
 * holds the active model per side, with slot 0 for the user and slot 1 for the opponent, while
 * WrestlersByType holds every team member per side. Listeners registered on the sequence-finished
 * event run once, on an Update after OnAnimSequenceCompleted, and are then dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonFx.Json;
using MisaFen;
using UnityEngine;

/// <summary>
/// Scene singleton. Outside code reaches it through
/// Singleton&lt;WrestlerFightController&gt;.Instance, and several of its own methods go through
/// that same instance rather than this.
/// </summary>
public class WrestlerFightController : Singleton<WrestlerFightController>
{
    #region Constants

    public const string PH_Character = "PlaceholderPackages/PH_Character";
    public const string PH_Ability = "PlaceholderPackages/PH_AbilityPackage";
    public const string PH_Strike = "PlaceholderPackages/PH_StrikePackage";

    #endregion

    #region Public Members

    /// <summary>
    /// Active model per side: slot 0 is the user's fighter and slot 1 the opponent's. Most methods
    /// index it with a player index or (int)PlayerType and expect both slots to be filled. Victory
    /// loading applies clips only to a model that currently sits in one of these slots.
    /// </summary>
    public WrestlerModel[] Wrestlers = new WrestlerModel[2];
    public Transform GlobalSpwanPoint;
    public Transform BackgroundSpawnPoint;

    public BattleGroundModel BattleGroundMdl;
    string battleGroundName;

    /// <summary>
    /// Every spawned model across both teams. PlayTagSwitch uses a model's position in this list as
    /// its player index. DestroySS destroys each entry but does not clear the list.
    /// </summary>
    public List<WrestlerModel> AllWrestlers = new List<WrestlerModel>();
    /// <summary>
    /// Team rosters indexed by (int)PlayerType. EmptyResetNonActiveWrestlers skips position 0 of
    /// each team and resets the members from position 1 on.
    /// </summary>
    public List<WrestlerModel>[] WrestlersByType = new List<WrestlerModel>[]
    {
        new List<WrestlerModel>(),
        new List<WrestlerModel>()
    };

    /// <summary>
    /// Pairs of (tier, variation) built by StrikeP2CamInfoAssign from the keys of
    /// P2_Strike_P2_Cam_Check. CheckStrikeP2CamUsage searches them when FlipCamera handles an
    /// opponent strike.
    /// </summary>
    public List<KeyValuePair<int, float>> P2_Strike_Tier_Var_Info = new List<KeyValuePair<int, float>>();
    /// <summary>
    /// Only the keys are read. Each key must be an underscore-separated ID whose third part is T0
    /// followed by digits and whose fourth part is a number.
    /// </summary>
    public Dictionary<string, bool> P2_Strike_P2_Cam_Check = new Dictionary<string, bool>();
    public Dictionary<int, string> P2_strike_info_use_P2Cam = new Dictionary<int, string>();

    public Transform[] WrestlerSpawnPoints;
    public Transform WrestlerFlipParent;

    bool mAnimEventInterrupt = false;

    public int PinVariationCount = 3;
    public int VictoryVariationCount = 3;
    public int[] ComboVariationCount_P1;
    public int[] ComboVariationCount_P2;

    public bool AllowTurnInterrupt = true;
    public float wrestler_anim_skip_value = 0.1f;

    public Material ArenaMaterial;

    public RuntimeAnimatorController StyleOverrideController;
    public RuntimeAnimatorController StyleOverrideCamController;

    /// <summary>
    /// Multicast listeners for the end of the current animation sequence. Update invokes them once
    /// and then clears the event, so each registration lasts for a single sequence.
    /// </summary>
    event EventDelegate.Callback onAnimSequenceFinished;

    /// <summary>
    /// Side whose move is playing, set by PlayWrestlerAnims. The non-idle, non-charge branch of
    /// SetWrestlersRotation turns both spawn points according to it.
    /// </summary>
    public PlayerType DrivingPlayer;
    public bool DisplayAnimationLog;

    /// <summary>
    /// Candidate non-exclusive victories, rebuilt by SetupRandomVictoryLists. It stays empty for
    /// team matches.
    /// </summary>
    public List<VictoryAnimData> VictoryList;
    public GameObject ShadowBlobPrefab;

    int mLoadCount;
    int mLoadDoneCount;
    /// <summary>
    /// Set by OnAnimSequenceCompleted and consumed in Update, which defers the callbacks to the
    /// next frame that is not tutorial-paused.
    /// </summary>
    bool mIsAnimSequenceFinished;

    List<string> mDebugP1PackageNames = new List<string>();

    #endregion

    #region Public Methods

    public void SetAnimEventInterrupt(bool flag)
    {
        mAnimEventInterrupt = flag;
    }

    public bool GetAnimEventInterrupt()
    {
        return mAnimEventInterrupt;
    }

    #endregion

    #region MonoBehaviour methods

    /// <summary>
    /// Devices that KFFLODManager does not flag as low end are switched to quality level 1 before
    /// the base singleton setup runs. Low-end devices keep their current level.
    /// </summary>
    protected override void Awake()
    {
        if (!KFFLODManager.IsLowEndDevice ())
        {
            QualitySettings.SetQualityLevel (1);
        }
        base.Awake ();
    }

    /// <summary>
    /// Tears down the battle's character content. It destroys every model in AllWrestlers, then
    /// unloads each player's character, strike and roster on-demand bundles, followed by all
    /// ability, victory and prop bundles. AllWrestlers and the Wrestlers slots still hold the
    /// destroyed references afterwards.
    /// </summary>
    public void DestroySS()
    {
        foreach(WrestlerModel w in AllWrestlers)
        {
            Destroy(w.gameObject);
        }

        foreach(PlayerState ps in WPGame.Instance.AllPlayers)
        {
            ps.Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.CHARACTER);
            ps.Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.STRIKE);

            ps.Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.ROSTER);
        }

        //Force the abilities to ready for load
        DataManager<AbilityDataManager, AbilityData>.Instance.UnloadAllAbilities();
        DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.UnloadAllVictoryAssetBundles();
        DataManager<CharacterPropDataManager, CharacterPropData>.Instance.UnloadAllCharacterPropAssetBundles();
    }

    /// <summary>
    /// Restores both fighters' swappable gear to its default look: default object on, swap object
    /// and its VFX off. It then clears WeaponIsOn on the current player's animator. Nothing happens
    /// when GetCurrentPlayerIndex returns -1 or less. Otherwise both Wrestlers slots must be
    /// filled, because the loop covers indices 0 and 1 whatever the player count.
    /// </summary>
    public void ResetWeapons()
    {
        int CurrentPlayerIndex = WPGame.Instance.GetCurrentPlayerIndex();
        if(CurrentPlayerIndex > -1)
        {
            int[] players = { 0, 1 };

            for (int i = 0; i < players.Length; i++)
            {
                var swapLists = Wrestlers[players[i]].GetComponent<CharacterCustomSetting>().swapLists;
                foreach(var swapList in swapLists)
                {
                    if (swapList.Default != null)
                    {
                        swapList.Default.SetActive(true);
                    }
                    if (swapList.Swap != null)
                    {
                        swapList.Swap.SetActive(false);
                    }
                    if (swapList.VFX_OBJ.Length > 0)
                    {
                        foreach(var VFX in swapList.VFX_OBJ)
                        {
                            VFX.SetActive(false);
                        }
                    }
                }
            }

            // Only the mover's animator has its weapon flag cleared. The other side's WeaponIsOn
            // keeps its value.
            Animator camAnim = Wrestlers[CurrentPlayerIndex].animator;
            camAnim.SetBool("WeaponIsOn", false);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Coroutine that spawns the arena under BackgroundSpawnPoint. The arena name defaults to the
    /// League_FTUE league's arena and is replaced by the active quest league's arena when one is
    /// set. The prefab is looked up at BattleBG/&lt;name&gt;/&lt;name&gt;, so an arena named Harbor
    /// gives BattleBG/Harbor/Harbor. The name is kept in battleGroundName, which
    /// SetupCharacterPropObject passes to the prop lookup, so this should run before props are set
    /// up.
    /// </summary>
    public IEnumerator LoadBattleBG(QuestData _qData)
    {
        //Default battle bg loading instruction
        battleGroundName = DataManager<LeagueDataManager, LeagueData>.Instance.GetData("League_FTUE", true).Arena;
        //Sets the bg for quest throught KAIJU story mode only
        if (PlayerInfoScript.Instance.StateData.CurrentActiveQuestLeague != null)
        {
            battleGroundName = PlayerInfoScript.Instance.StateData.CurrentActiveQuestLeague.Arena;
        }

        UnityEngine.AssetBundle bgBundle = _qData.bgAssetBundle;

        AssetBundleType assetBundleType = AssetBundleType.ResourceBundle;
        // In on-demand mode the resource is read as an OnDemandBundle. Otherwise it is read as a
        // ResourceBundle, with the quest's bundle field passed along as it is.
        if(LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            assetBundleType = AssetBundleType.OnDemandBundle;
        }

        // The bundle is fetched only when on-demand mode is on and the quest has none cached. The
        // field is read again after the wait, because the local copy was taken before the load.
        if(LORNETIAResourceManager.Instance.LoadSSFromODB() && bgBundle == null)
        {
            yield return _qData.LoadBattleBGAssetBundleAsync();
        }

        bgBundle = _qData.bgAssetBundle;
        var prefab = LORNETIAResourceManager.Instance.LoadResource(bgBundle, "BattleBG/" + battleGroundName + "/" + battleGroundName, assetBundleType);
        // If the prefab is missing, nothing is spawned. If the spawned object has no
        // BattleGroundModel, BattleGroundMdl keeps its earlier value.
        if (prefab != null)
        {
            GameObject battleBGObj = BackgroundSpawnPoint.InstantiateAsChild(prefab) as GameObject;
            BattleGroundModel newBattleGroundMdl = battleBGObj.GetComponent<BattleGroundModel>();
            
            if (newBattleGroundMdl != null)
            {
                BattleGroundMdl = newBattleGroundMdl;
            }
        }
    }

    /// <summary>
    /// Maps the player's character type enum, compared by its name, to the float used by the
    /// Animator's Character_Type parameter: Jaeger gives 0, Kaiju gives 1 and anything else gives
    /// 2. Callers that write the parameter fold 2 back to 0. playerID indexes
    /// WPGame.Instance.Players directly.
    /// </summary>
    public float GetCharacterType(int playerID)
    {
        float characterType = 0;
        string charType = WPGame.Instance.Players[playerID].Wrestler.Form.SSGroup.CharacterType.ToString();

        // corner check flag for order change
        if (charType == "Jaeger")
        {
            characterType = 0;
        }
        else if (charType == "Kaiju")
        {
            characterType = 1;
        }
        else
        {
            characterType = 2;
        }

        return characterType;
    }

    /// <summary>
    /// Same mapping for a type name that is already a string. The comparison is case-sensitive, so
    /// kaiju in lower case yields 2.
    /// </summary>
    public float GetCharacterType(string characterTypeName)
    {
        float characterType = 0;
        if (characterTypeName == "Jaeger")
        {
            characterType = 0;
        }
        else if (characterTypeName == "Kaiju")
        {
            characterType = 1;
        }
        else
        {
            characterType = 2;
        }

        return characterType;
    }

    /// <summary>
    /// Starts one fire-and-forget coroutine per player that loads that player's generic animation
    /// package into its animator and the camera's. No opponent type or ability index applies, so
    /// None and -1 are passed. The method returns before the loads finish.
    /// </summary>
    public void LoadRuntimeGenericAnimations()
    {
        for (int i = 0; i < WPGame.Instance.Players.Length; i++)
        {
            var wrestler = WPGame.Instance.Players[i].Wrestler;
            CharacterType opponentType = CharacterType.None;
            int abilityIndex = -1;
            var info = new ODBPackageInfo(ODBPackageType.GENERIC_ANIM, wrestler, i, opponentType, abilityIndex);
            StartCoroutine(LoadRuntimeODBAnimSingleCo(info));
        }
    }

    /// <summary>
    /// Same as the generic loader but for leaf-node packages. In on-demand mode both of these
    /// package types still take the synchronous resource path in LoadRuntimeODBAnimSingleCo.
    /// </summary>
    public void LoadRuntimeLeafNodeAnimations()
    {
        for (int i = 0; i < WPGame.Instance.Players.Length; i++)
        {
            var wrestler = WPGame.Instance.Players[i].Wrestler;
            CharacterType opponentType = CharacterType.None;
            int abilityIndex = -1;
            var info = new ODBPackageInfo(ODBPackageType.LEAFNODE, wrestler, i, opponentType, abilityIndex);
            StartCoroutine(LoadRuntimeODBAnimSingleCo(info));
        }
    }

    /// <summary>
    /// Starts one load per ability slot per player, tagging each with the opponent's character
    /// type. Mathf.Abs(i-1) picks the other side: player 0 gets player 1's type and player 1 gets
    /// player 0's. A third player at index 2 would also get index 1.
    /// </summary>
    public void LoadRuntimeAbilityAnimations()
    {
        for (int i = 0; i < WPGame.Instance.Players.Length; i++)
        {
            var wrestler = WPGame.Instance.Players[i].Wrestler;
            for (int j = 0; j < wrestler.AbilitySet.Length; j++)
            {
                var opponentType = WPGame.Instance.Players[Mathf.Abs(i-1)].Wrestler.Form.SSGroup.CharacterType;
                int abilityIndex = j;
                var info = new ODBPackageInfo(ODBPackageType.ABILITY, wrestler, i, opponentType, abilityIndex);
                StartCoroutine(LoadRuntimeODBAnimSingleCo(info));
            }
        }
    }

    /// <summary>
    /// Gathers the target fighter's controller and the camera align node's controller so one
    /// package can patch both. Wrestlers[info.playerId] must already be spawned. In on-demand mode,
    /// ability and strike packages are awaited through ODBManager's coroutine. Generic and
    /// leaf-node packages load synchronously from local resources, and so does every type when
    /// on-demand mode is off.
    /// </summary>
    IEnumerator LoadRuntimeODBAnimSingleCo(ODBPackageInfo info)
    {
        var wrestler = info.wrestler;

        var target_anim_source = Wrestlers[info.playerId].animator;
        var ctlr = target_anim_source.runtimeAnimatorController;

        var camera_anim_source = Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim;
        var ctlrCam = camera_anim_source.runtimeAnimatorController;
        List<RuntimeAnimatorController> ctlrs = new List<RuntimeAnimatorController>();

        ctlrs.Add(ctlr);
        ctlrs.Add(ctlrCam);

        if (LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            if(info.pkgType == ODBPackageType.LEAFNODE || info.pkgType == ODBPackageType.GENERIC_ANIM)
            {
                Singleton<ODBManager>.Instance.LoadODBPackageFromResource(ctlrs, info);
            }
            else
            {
                yield return StartCoroutine(Singleton<ODBManager>.Instance.LoadODBPackageCo(ctlrs, info));
            }
        }
        else
        {
            Singleton<ODBManager>.Instance.LoadODBPackageFromResource(ctlrs, info);
        }
    }

    /// <summary>
    /// Fills the debug package-name list with two fixed entries. Repeated calls append duplicates.
    /// </summary>
    void SetUpDebugPackageName()
    {
        mDebugP1PackageNames.Add("Jaeger_01(K)");
        mDebugP1PackageNames.Add("Kaiju_01(j)");
    }

    /// <summary>
    /// Converts each key of P2_Strike_P2_Cam_Check into a (tier, variation) pair. For a key such as
    /// A_B_T03_2, part 2 is T03, removing T0 leaves 3, and part 3 gives 2 minus 1 = 1, so (3, 1.0)
    /// is stored. Keys with fewer than four parts or non-numeric parts throw. Entries are appended
    /// without clearing, so a second call stores duplicates, which CheckStrikeP2CamUsage tolerates.
    /// </summary>
    public void StrikeP2CamInfoAssign()
    {
        if(P2_Strike_P2_Cam_Check.Count > 0)
        {
            foreach (KeyValuePair<string, bool> pair in P2_Strike_P2_Cam_Check)
            {
                if (pair.Key != null)
                {
                    string[] strikeID = pair.Key.Split('_');
                    string tier = strikeID[2].Replace("T0", string.Empty);
                    int tier_Int = Int32.Parse(tier);

                    float var = 0;
                    var = float.Parse(strikeID[3]);
                    var = var - 1;

                    KeyValuePair<int, float> datakind = new KeyValuePair<int, float>(tier_Int, var);
                    P2_Strike_Tier_Var_Info.Add(datakind);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any stored pair matches both the tier and the variation exactly. The
    /// variation is compared as a float with ==, so it must carry the value the key produced, such
    /// as 1.0 for a key ending in _2. An empty list gives false.
    /// </summary>
    public bool CheckStrikeP2CamUsage(int _tier, float _var)
    {
        bool should_use_p2Cam = false;
        foreach(KeyValuePair<int, float> pair in P2_Strike_Tier_Var_Info)
        {
            if(pair.Key == _tier && pair.Value == _var)
            {
                should_use_p2Cam = true;
            }
        }

        return should_use_p2Cam;
    }

    /// <summary>
    /// Loads each spawned fighter's strike package, tagged with the other side's character type.
    /// Unlike the other loaders, it skips players whose Wrestlers slot is null.
    /// </summary>
    public void LoadRuntimeStrikeAnimations()
    {
        for (int i = 0; i < WPGame.Instance.Players.Length; i++)
        {
            if(Wrestlers[i] != null)
            {
                var wrestler = WPGame.Instance.Players[i].Wrestler;
                int AbilityIndex = -1;
                CharacterType OpponentType = WPGame.Instance.Players[Mathf.Abs(i - 1)].Wrestler.Form.SSGroup.CharacterType;
                var info = new ODBPackageInfo(ODBPackageType.STRIKE, wrestler, i, OpponentType, AbilityIndex);
                StartCoroutine(LoadRuntimeODBAnimSingleCo(info));
            }
        }
    }

    #endregion

    #region Load Victory Package

    /// <summary>
    /// Rebuilds VictoryList from the victory data, skipping exclusive entries. Entries are added
    /// only in matches where the player team size is at most one, and then only those without Tag.
    /// With a larger team the list ends up empty and GetRandomVictory returns null.
    /// </summary>
    void SetupRandomVictoryLists()
    {
        XvYMatchType match_type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GetXvYMatchType();
        VictoryList = new List<VictoryAnimData>();

        for (int i = 0; i < DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.GetDataCount(); i++)
        {
            VictoryAnimData vic_data = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.GetData(i);
            if (vic_data.Exclusive)
            {
                continue;
            }

            if (match_type.playerTeamSize <= 1 && !vic_data.Tag)
            {
                VictoryList.Add(vic_data);
            }
        }
    }

    /// <summary>
    /// Picks uniformly from VictoryList. Random.Range with int bounds excludes the upper bound, so
    /// every index from 0 to Count-1 can come up. Returns null on an empty list.
    /// </summary>
    VictoryAnimData GetRandomVictory()
    {
        if (VictoryList.Count == 0)
        {
            return null;
        }

        int index = UnityEngine.Random.Range(0, VictoryList.Count);
        return VictoryList[index];
    }

    /// <summary>
    /// Returns the first exclusive victory, in data order, whose WrestlerA_GroupID equals the
    /// GroupID of the player at targetIndex. Returns null when the index is out of range, the slot
    /// is null or no exclusive entry matches.
    /// </summary>
    VictoryAnimData FindExlusiveVictory(PlayerState[] player_group, bool mustMatch = true, int targetIndex = 0)
    {
        if (targetIndex >= player_group.Length || player_group[targetIndex] == null)
        {
            return null;
        }

        string victory_id = player_group[targetIndex].Wrestler.Form.GroupID;
        for (int i = 0; i < DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.GetDataCount(); i++)
        {
            VictoryAnimData vic_data = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.GetData(i);
            if (!vic_data.Exclusive)
            {
                continue;
            }

            if (vic_data.WrestlerA_GroupID == victory_id)
            {
                return vic_data;
            }
        }
        return null;
    }

    /// <summary>
    /// Loads a victory prefab and briefly instantiates it under this object to read its
    /// VictoryAnimationPackage. It applies the clips to the team member at index, then destroys the
    /// instance. In on-demand mode, a missing bundle or prefab leaves nothing applied. In resource
    /// mode, a missing prefab ends the coroutine early.
    /// </summary>
    IEnumerator LoadVictoryPrefab(VictoryAnimData data, PlayerState[] player_group, bool exclude_a = false, int index = 0)
    {
        string prefabName = data.PrefabFileName;
        XvYMatchType match_type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GetXvYMatchType(true);

        GameObject anim_prefab = null;
        if (LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            if(data.victoryAssetBundle == null)
            {
                yield return data.LoadVictoryAssetBundleAsync();
            }

            if(data.victoryAssetBundle != null)
            {
                AssetBundleType type = AssetBundleType.OnDemandBundle;
                var _prefab = LORNETIAResourceManager.Instance.LoadResource(data.victoryAssetBundle, "Victories/" + prefabName, type, true) as GameObject;
                if (_prefab != null)
                {
                    anim_prefab = _prefab;
                }
            }
        }
        else
        {
            anim_prefab = (GameObject)LORNETIAResourceManager.Instance.LoadResource("Victories/" + prefabName);
            if (anim_prefab == null)
            {
                yield break;
            }
        }

        GameObject anim_obj = null;
        if (anim_prefab != null)
        {
            anim_obj = gameObject.InstantiateAsChild(anim_prefab);
            VictoryAnimationPackage anim_package = anim_obj.GetComponent<VictoryAnimationPackage>();
            if (anim_package != null)
            {
                // The side is decided by reference: only the exact array
                // WPGame.Instance.UserPlayers counts as the user team and maps to package slot 1,
                // while any other array goes to the opponent team with slot 2. The slot selects
                // the dummy clip names and the Wrestlers entry that LoadAnimationPackage checks. A
                // team member not sitting in Wrestlers[0] or Wrestlers[1] therefore gets nothing.
                if (player_group == WPGame.Instance.UserPlayers)
                {
                    Animator user_anim = WrestlersByType[(int)PlayerType.User][index].GetComponent<Animator>();
                    LoadAnimationPackage(anim_package, user_anim, 1, exclude_a);
                }
                else
                {
                    Animator opp_anim = WrestlersByType[(int)PlayerType.Opponent][index].GetComponent<Animator>();
                    LoadAnimationPackage(anim_package, opp_anim, 2, exclude_a);
                }
            }           
            Destroy(anim_obj);
        }
    }

    /// <summary>
    /// Assigns a victory to each member of one team in turn, waiting for each load. A member whose
    /// group has an exclusive victory gets that one. The rest share SelectedVictories[n], where n
    /// is 0 for the user team and 1 for the opponent team, after the data manager picks random
    /// victories for slot n. SelectedVictories is reset first when it is empty.
    /// </summary>
    IEnumerator LoadVictoryAnimations(PlayerState[] player_group, int n)
    {
        if (DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.SelectedVictories.Count == 0)
        {
            DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.ResetRandomVictory();
        }

        DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.SetRandomVictory(n);

        VictoryAnimData[] victory_exclusive = new VictoryAnimData[player_group.Length];

        for (int i = 0; i < player_group.Length; i++)
        {
            victory_exclusive[i] = FindExlusiveVictory(player_group, false, targetIndex: i);
            
            if (victory_exclusive[i] == null)
            {
                VictoryAnimData vic_data = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.SelectedVictories[n];
                yield return StartCoroutine(LoadVictoryPrefab(vic_data, player_group, false, index: i));
            }
            else
            {
                yield return StartCoroutine(LoadVictoryPrefab(victory_exclusive[i], player_group, false, index: i));
            }
        }

        yield return null;
    } 
    	
	/// <summary>
	/// Coroutine that loads victory clips for the user team and then the opponent team. It then
	/// rewrites player and character indices with set_idle on, parks team members after position 0
	/// in Empty_Reset, and finally unloads the victory bundles. The bundles are released only after
	/// both teams' packages have been applied.
	/// </summary>
	public IEnumerator LoadRuntimeVictoryAnimations()
    {
        //randomize victory for only one highlight animation that will be applied for both
        SetupRandomVictoryLists();

        PlayerState[] user = WPGame.Instance.UserPlayers;
        PlayerState[] opponent = WPGame.Instance.OpponentPlayers;
        yield return StartCoroutine(LoadVictoryAnimations(user, 0));

        yield return StartCoroutine(LoadVictoryAnimations(opponent, 1));

        PrintCurrentIndexStatus(WPGame.Instance.GetCurrentGameState());

        //Reset the index after package is loaded
        Singleton<WrestlerFightController>.Instance.UpdateMechanimPlayerIndex(true);
        Singleton<WrestlerFightController>.Instance.EmptyResetNonActiveWrestlers();

        //Force the victories to ready for load
        DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.UnloadAllVictoryAssetBundles();
    }
    #endregion

    #region Load Idle Package

    /// <summary>
    /// Loads Idles/&lt;prefab&gt; from resources and applies its four idle clips to target_anim
    /// under slot index + 1, so layer index 2 overrides the clips numbered 03. The temporary
    /// instance is then destroyed. A missing prefab or package leaves the animator unchanged.
    /// </summary>
    public void LoadIdleAnimationPackage(string prefab, Animator target_anim, int index)
    {
        GameObject anim_obj = null;
        GameObject anim_prefab = (GameObject)LORNETIAResourceManager.Instance.LoadResource("Idles/" + prefab);
        if (anim_prefab != null)
        {
            anim_obj = gameObject.InstantiateAsChild(anim_prefab);
            IdleAnimationPackage anim_package = anim_obj.GetComponent<IdleAnimationPackage>();
            if (anim_package != null)
            {
                LoadAnimationPackage(anim_package, target_anim, index +1);
            }
            DestroyObject(anim_obj);
        }
    }

    /// <summary>
    /// Returns true when any member of the given team has a body group equal to size. It checks the
    /// whole team, not only the active fighter. Any PlayerType other than User or Opponent gives
    /// false.
    /// </summary>
    public bool AreThereAnyPlayersOfThisSize(PlayerType type, BodyGroup size)
    {
        if (type == PlayerType.User)
        {
            foreach (var player in WPGame.Instance.UserPlayers)
            {
                if (player.Wrestler.Form.Group == size)
                {
                    return true;
                }
            }
        }

        if (type == PlayerType.Opponent)
        {
            foreach (var player in WPGame.Instance.OpponentPlayers)
            {
                if (player.Wrestler.Form.Group == size)
                {
                    return true;
                }
            }
        }        

        return false;
    }

    /// <summary>
    /// Walks every WrestlerLayerIndex value and, for each size pairing present between the two
    /// teams, loads the matching idle packages into Wrestlers[0]'s animator only. Mixed-size pairs
    /// load both orientations: user Small against opponent Medium loads Small_Medium into
    /// SIZE_SMALL_LEFT and Medium_Small into SIZE_MEDIUM_LEFT. Because the size checks cover whole
    /// teams, one call can load several pairings, and a pair can load twice when both directions
    /// exist. Medium against Medium loads nothing. The loop assumes the enum values run from 0
    /// without gaps.
    /// </summary>
    public void LoadRuntimeIdleAnimations()
    {
        int count = System.Enum.GetValues(typeof(WrestlerLayerIndex)).Length;

        Animator target_anim = Wrestlers[0].animator;
        if (target_anim == null)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            // The UNUSED layer index never receives a package.
            if (i == (int)WrestlerLayerIndex.UNUSED)
            {
                continue;
            }

            if (i == (int)WrestlerLayerIndex.SIZE_SMALL && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Small) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Small))
            {
                LoadIdleAnimationPackage("Small_Small", target_anim, i);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_SMALL_LEFT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Small) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Medium))
            {
                LoadIdleAnimationPackage("Small_Medium", target_anim, (int)WrestlerLayerIndex.SIZE_SMALL_LEFT);
                LoadIdleAnimationPackage("Medium_Small", target_anim, (int)WrestlerLayerIndex.SIZE_MEDIUM_LEFT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_SMALL_RIGHT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Small) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Large))
            {
                LoadIdleAnimationPackage("Small_Large", target_anim, (int)WrestlerLayerIndex.SIZE_SMALL_RIGHT);
                LoadIdleAnimationPackage("Large_Small", target_anim, (int)WrestlerLayerIndex.SIZE_LARGE_LEFT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_MEDIUM_LEFT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Medium) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Small))
            {
                LoadIdleAnimationPackage("Medium_Small", target_anim, (int)WrestlerLayerIndex.SIZE_MEDIUM_LEFT);
                LoadIdleAnimationPackage("Small_Medium", target_anim, (int)WrestlerLayerIndex.SIZE_SMALL_LEFT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_MEDIUM && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Medium) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Medium))
            {
                //Normal
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_MEDIUM_RIGHT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Medium) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Large))
            {
                LoadIdleAnimationPackage("Medium_Large", target_anim, (int)WrestlerLayerIndex.SIZE_MEDIUM_RIGHT);
                LoadIdleAnimationPackage("Large_Medium", target_anim, (int)WrestlerLayerIndex.SIZE_LARGE_RIGHT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_LARGE_LEFT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Large) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Small))
            {
                LoadIdleAnimationPackage("Large_Small", target_anim, (int)WrestlerLayerIndex.SIZE_LARGE_LEFT);
                LoadIdleAnimationPackage("Small_Large", target_anim, (int)WrestlerLayerIndex.SIZE_SMALL_RIGHT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_LARGE_RIGHT && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Large) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Medium))
            {
                LoadIdleAnimationPackage("Large_Medium", target_anim, (int)WrestlerLayerIndex.SIZE_LARGE_RIGHT);
                LoadIdleAnimationPackage("Medium_Large", target_anim, (int)WrestlerLayerIndex.SIZE_MEDIUM_RIGHT);
            }
            else if (i == (int)WrestlerLayerIndex.SIZE_LARGE && AreThereAnyPlayersOfThisSize(PlayerType.User, BodyGroup.Large) && AreThereAnyPlayersOfThisSize(PlayerType.Opponent, BodyGroup.Large))
            {
                LoadIdleAnimationPackage("Large_Large", target_anim, i);
            }
        }
    }
    #endregion

    #region AnimationPakcageApplyToAnimator

    /// <summary>
    /// Zero-pads the index to two digits between prefix and suffix: corner_ with 3 and A gives
    /// corner_03A, and 12 stays 12. Negative indices also take the 0 prefix, so -1 gives 0-1.
    /// </summary>
    string FormatAbilityIndex(string prefix, int index, string suffix)
    {
        string index_string = string.Empty;
        if (index < 10)
        {
            index_string = "0" + index.ToString();
        }
        else
        {
            index_string = index.ToString();
        }

        return prefix + index_string + suffix;
    }

    /// <summary>
    /// Replaces the clips whose original names are stand_stand_&lt;NN&gt;A,
    /// stand_stand_&lt;NN&gt;B, corner_&lt;NN&gt;A and corner_&lt;NN&gt;B with the package's four
    /// clips, where NN is index padded to two digits. The controller must be an
    /// AnimatorOverrideController, or the explicit cast throws. A null animator does nothing.
    /// </summary>
    public void LoadAnimationPackage(IdleAnimationPackage package, Animator target_anim_source, int index)
    {
        if (target_anim_source == null)
        {
            return;
        }

        var ctlr = (AnimatorOverrideController)target_anim_source.runtimeAnimatorController;
        if (ctlr != null)
        {

            AnimationClipOverrides overrides = new AnimationClipOverrides(ctlr.overridesCount);
            ctlr.GetOverrides(overrides);

            var stand_a = FormatAbilityIndex("stand_stand_", index, "A");
            var stand_b = FormatAbilityIndex("stand_stand_", index, "B");
            var corner_a = FormatAbilityIndex("corner_", index, "A");
            var corner_b = FormatAbilityIndex("corner_", index, "B");

            var newOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(4) {
                 new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(stand_a), package.Stand_A),
                 new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(stand_b), package.Stand_B),
                 new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(corner_a), package.Corner_A),
                 new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(corner_b), package.Corner_B)
            };
            ctlr.ApplyOverrides(newOverrides);
        }
    }

    /// <summary>
    /// Lets the package apply itself to the given animator, passing exclude_a through. It then
    /// applies the package to the camera align node with exclude_a set to false.
    /// </summary>
    public void LoadAnimationPackage2(VictoryAnimationPackage package, Animator target_anim_source, int index, bool exclude_a)
    {
        if (target_anim_source == null)
        {
            return;
        }

        package.LoadAnimationPackage(target_anim_source, index, exclude_a);

        Animator camera_animator = Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim;
        package.LoadAnimationPackage(camera_animator, index, false);
    }

    /// <summary>
    /// Applies a victory package only when target_anim_source belongs to the model in
    /// Wrestlers[index - 1], so index 1 means the user slot and 2 the opponent slot. In both the
    /// wrestler's and the camera's override controllers, Gen_Victory_Dummy_0&lt;index&gt; takes
    /// package.Victory and Gen_Victory_Cam_Dummy_0&lt;index&gt; takes package.Camera_Normal.
    /// </summary>
    public void LoadAnimationPackage(VictoryAnimationPackage package, Animator target_anim_source, int index, bool exclude_a)
    {
        if (target_anim_source == null)
        {
            return;
        }

        WrestlerModel model = target_anim_source.GetComponent<WrestlerModel>();
        // Index 0 would read Wrestlers[-1] and throw, so callers pass 1 or 2.
        if (Wrestlers[index -1] == model)
        {
            var ctlr = (AnimatorOverrideController)target_anim_source.runtimeAnimatorController;
            Animator camera_anim = Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim;
            var cam_ctlr = (AnimatorOverrideController)camera_anim.runtimeAnimatorController;

            // Maps each dummy clip name to its replacement clip. For index 2 the keys are
            // Gen_Victory_Dummy_02 and Gen_Victory_Cam_Dummy_02.
            Dictionary<string, AnimationClip> glue = new Dictionary<string, AnimationClip>();
            string package_victory_name = "Gen_Victory_Dummy_0" + index;

            string package_cam_name =  "Gen_Victory_Cam_Dummy_0" + index;

            glue.Add(package_victory_name, package.Victory);
            glue.Add(package_cam_name, package.Camera_Normal);

            List<AnimatorOverrideController> controllers = new List<AnimatorOverrideController>();
            controllers.Add(ctlr);
            controllers.Add(cam_ctlr);

            foreach (AnimatorOverrideController controller in controllers)
            {
                AnimationClipOverrides overrides = new AnimationClipOverrides(controller.overridesCount);
                controller.GetOverrides(overrides);

                // Collects only the pairs whose original clip name is a glue key, each paired with
                // its package clip.
                AnimationClipOverrides newOverrides = new AnimationClipOverrides(controller.overridesCount);

                foreach(KeyValuePair<AnimationClip, AnimationClip> kvp in overrides)
                {
                    var key = kvp.Key;
                    var value = kvp.Value;

                    if (key == null)
                    {
                        continue;
                    }

                    AnimationClip comparisonDummyKey = null;
                    glue.TryGetValue(key.name, out comparisonDummyKey);

                    // A null package clip looks the same as a missing key here, so a package
                    // without a victory or camera clip contributes no pair for that dummy.
                    bool keysMatch = comparisonDummyKey != null;

                    if (keysMatch)
                    {
                        KeyValuePair<AnimationClip, AnimationClip> kvpOrigin = new KeyValuePair<AnimationClip, AnimationClip>(kvp.Key, comparisonDummyKey);
                        newOverrides.Add(kvpOrigin);
                    }
                }
                controller.ApplyOverrides(newOverrides);
            }
        }
    }

    #endregion AnimationPackageApplyToAnimator

    #region Positioning Entities
    /// <summary>
    /// Zeroes both spawn points' local rotation. It writes through the singleton instance, which is
    /// this object when the scene has one controller.
    /// </summary>
    public void ResetWrestlerRotationsOnTurn()
    {
        Quaternion q = Quaternion.Euler(Vector3.zero);
        Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].localRotation = Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[1].localRotation = q;
    }

    /// <summary>
    /// Turns both spawn points the same way: no rotation when player_index equals
    /// (int)PlayerType.User, otherwise 180 degrees about Y.
    /// </summary>
    public void SetWrestlersRotation(int player_index)
    {
        Quaternion q = (player_index == (int)PlayerType.User) ? Quaternion.Euler(Vector3.zero) : Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
        Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].localRotation = Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[1].localRotation = q;
    }

    /// <summary>
    /// Idle poses keep the current rotation. For a charge, spawn point 0 faces forward and spawn
    /// point 1 is turned 180 degrees. For any other move both spawn points follow DrivingPlayer:
    /// forward for the user, 180 degrees for the opponent.
    /// </summary>
    public void SetWrestlersRotation(Animator fighter, bool isIdle, bool isCharge)
    {
        if (isIdle)
        {
            return;
        }
        //cause charge will be always from opponent's point of view
        if (isCharge)
        {
            Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].localRotation = Quaternion.Euler(Vector3.zero);
            Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[1].localRotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
        }
        else
        {
            Quaternion q = (DrivingPlayer == PlayerType.User) ? Quaternion.Euler(Vector3.zero) : Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
            Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].localRotation = Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[1].localRotation = q;
        }
    }

    #endregion Positioning Entities

    #region Camera

    /// <summary>
    /// Mirrors the style camera and turns the camera node and the global spawn point for the side
    /// being played. With flip on, the pivot's Z scale becomes -1. Its X scale becomes -1 for
    /// abilities, whenever the flag below is off, for submissions and pins, or when the strike is
    /// listed for the P2 camera. In any other case with the flag set, X keeps its previous value.
    /// With flip off, both scales return to 1 and the angles go to 180 and 90 degrees.
    /// </summary>
    public void FlipCamera(bool flip, AnimationType animType)
    {
        Transform StyleCamPivot = MisaFen.Singleton<WrestlerFightCamera>.Instance.StyleCam.CamFlipParent.transform;
        Transform CamNode = MisaFen.Singleton<WrestlerFightCamera>.Instance.CameraNode.transform;

        bool isCharacterKaiju = false;
        bool isP2Cam = false;

        // These two values are the lookup pair for CheckStrikeP2CamUsage. The camera's Tier_ID
        // plus one is matched against the stored tiers, and its Combo_Var against the stored
        // variations, which were reduced by one when parsed.
        int anim_index = MisaFen.Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.GetInteger("Tier_ID") + 1;
        float var = MisaFen.Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.GetFloat("Combo_Var");

        if (Wrestlers[1] != null)
        {
            // isCharacterKaiju is set only when the second slot's Character_Type is exactly 0. A
            // missing second fighter leaves it false.
            var characterType = Wrestlers[1].animator.GetFloat("Character_Type");
            if (characterType == 0f)
            {
                isCharacterKaiju = true;
            }
            else
            {
                isCharacterKaiju = false;
            }
        }

        // The P2 camera lookup happens only for strikes while player index 1 is moving and the
        // flag is set.
        if((int)animType == (int)AnimationType.Strike && WPGame.Instance.GetCurrentPlayerIndex() == 1) //Strike + attacked by P2
        {
            if (isCharacterKaiju)
            {
                isP2Cam = CheckStrikeP2CamUsage(anim_index, var);
            }
        }

        if (flip)
        {
            StyleCamPivot.SetLocalScaleZ(-1f);
            if(animType == AnimationType.Ability || !isCharacterKaiju)
            {
                StyleCamPivot.SetLocalScaleX(-1f);
            }
            else if (animType == AnimationType.Submission && isCharacterKaiju != false)
            {
                StyleCamPivot.SetLocalScaleX(-1f);
            }
            else if(animType == AnimationType.Pin && isCharacterKaiju != false)
            {
                StyleCamPivot.SetLocalScaleX(-1f);
            }
            else if(isP2Cam == true) //Set the desire value for strike if they are OK
            {
                StyleCamPivot.SetLocalScaleX(-1f);
            }

            CamNode.localEulerAngles = new Vector3(0, 0, 0);
            GlobalSpwanPoint.localEulerAngles = new Vector3(0f, 270f, 0f);
        }
        else
        {
            StyleCamPivot.SetLocalScaleZ(1f);
            StyleCamPivot.SetLocalScaleX(1f);

            CamNode.localEulerAngles = new Vector3(0, 180f, 0);
            GlobalSpwanPoint.localEulerAngles = new Vector3(0f, 90f, 0f);
        }
    }

    #endregion Camera

    #region Slow Motion

    /// <summary>
    /// Sets each active fighter's animator to a tenth of normal speed, or back to 1. Models with a
    /// null animator are skipped, and the camera and other animators are left alone; SuperSlowMo
    /// covers those.
    /// </summary>
    public void SetWrestlersInSlowMotion(bool slow)
    {
        foreach (var wrestler in Wrestlers)
        {
            var anim = wrestler.animator;
            if(anim == null)
            {
                continue;
            }
            anim.speed = (slow == true) ? 0.1f : 1f; 
        }
    }

    #endregion Slow Motion

    #region MonoBehavior

    void Start()
    {
    }

    #endregion MonoBehavior


    #region Tools + Misc

    /// <summary>
    /// Checks value against the enum's member names without regard to case, so kaiju matches a
    /// member named Kaiju. Numeric text such as 1 never matches, and a null value throws.
    /// </summary>
    public bool EnumIsDefined(Type enumType, string value)
    {
        foreach (string name in Enum.GetNames(enumType))
        {
            if (name.ToLower() == value.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    #endregion


    #region Triggers, Animation Triggers

    /// <summary>
    /// Adds a listener for the end of the current sequence. It fires once, on the Update after
    /// OnAnimSequenceCompleted, and must be added again for any later sequence.
    /// </summary>
    public void SetAnimSequenceFinishCallback(EventDelegate.Callback callback)
    {
        onAnimSequenceFinished += callback;
    }

    /// <summary>
    /// Forwards to the parameter-driven PlayAnim, which writes the info's int and float parameters
    /// and then fires its trigger on the info's own animator.
    /// </summary>
    public void PlayWrestlerAnimsNew (AnimTriggerInfo info)
    {
        PlayAnim(info);
    }

    /// <summary>
    /// Plays one exchange for the side in info.player against the other side. With an ability, the
    /// trigger depends on its type: submissions use Submission_Trigger with Sub_Start_Type 0,
    /// others use Ability_Trigger, or Ability_Passive_Trigger for passive data. Without an ability,
    /// trigger_name plus _A, _B and _Cam goes to the attacker, defender and camera, with info.var
    /// as the combo variation. An empty trigger name or a missing animator ends the sequence at
    /// once, so waiting listeners still run.
    /// </summary>
    public void PlayWrestlerAnims(AnimTriggerInfo info)
    {
        Animator atkAnim = Wrestlers[(int)info.player].animator;
        Animator defAnim = Wrestlers[(int)!info.player].animator;

        DrivingPlayer = info.player;

        if (!string.IsNullOrEmpty(info.trigger_name) && atkAnim != null && defAnim != null)
        {
            if (info.ability != null)
            {
                // Cleared on all three animators first, so a submission, which never sets this
                // flag, does not inherit a finisher flag from an earlier move.
                atkAnim.SetBool("Pin_From_Finisher", false);
                defAnim.SetBool("Pin_From_Finisher", false);

                CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
                camAtts.CamAlignNodeAnim.SetBool("Pin_From_Finisher", false);

                string attack_trigger_end = String.Empty;
                int submissionIndex = -1;
                if (info.ability.Item.Type != AbilityType.Submission)
                {
                    attack_trigger_end = "Ability_Trigger";
                    if (info.ability.Item.Form is PassiveAbilityData)
                    {
                      attack_trigger_end = "Ability_Passive_Trigger";
                    }

                    // For non-submission abilities, Pin_From_Finisher is raised on both fighters
                    // and the camera exactly when the ability is a finisher.
                    atkAnim.SetBool("Pin_From_Finisher", info.ability.IsFinisher());
                    defAnim.SetBool("Pin_From_Finisher", info.ability.IsFinisher());
                    camAtts.CamAlignNodeAnim.SetBool("Pin_From_Finisher", info.ability.IsFinisher());
                }
                else
                {
                    attack_trigger_end = "Submission_Trigger";
                    submissionIndex = 0;
                }

                // The ability's index drives Ability_Index and Ability_ID on the attacker, the
                // defender and the camera.
                ProcessAnimTriggerReference(attack_trigger_end, atkAnim, defAnim, info.ability.Index, false, submissionIndex);
                return;
            }
            else
            {
                TriggerCam(info.trigger_name, info.@var);
                PlayAnim(atkAnim, info.trigger_name + "_A", info.@var);
                PlayAnim(defAnim, info.trigger_name + "_B", info.@var);

                return;
            }
        }
        else
        {
            OnAnimSequenceCompleted();
        }
    }

    /// <summary>
    /// Coroutine that spawns the props listed for this move, stage and character onto the attacker
    /// or the defender. Each prop is registered under a clip-event name so animation events can
    /// reach it. In on-demand mode each prop's bundle is awaited before its prefab is read. A
    /// listener added at the end clears both fighters' prop dictionaries when the sequence
    /// finishes, except for submissions, whose props stay registered.
    /// </summary>
    public IEnumerator SetupCharacterPropObject(CharacterPropInfo info)
    {
        bool isSubmission = false;
        if (info.ability != null)
        {
            // isSubmission is true when the ability plays its animation after the script. Without
            // an ability it stays false.
            isSubmission = (info.ability.PlayAnimAfterScript == false)? false : true;
        }

        WrestlerModel attackModel = Wrestlers[info.player.IntValue];
        WrestlerModel defendModel = Wrestlers[(!info.player).IntValue];

        WrestlerModel model = attackModel;

        int player_index = info.player.IntValue;
        string model_SS_ID = WPGame.Instance.Players[player_index].Wrestler.Form.SSGroup.ID;

        //find... existing props that follow same condition
        List<CharacterPropData> foundProps = DataManager<CharacterPropDataManager, CharacterPropData>.Instance.GetProps(info, model_SS_ID, battleGroundName);

        WrestlerClipEventReceiver clipReceiver = attackModel.GetComponent<WrestlerClipEventReceiver>();
        WrestlerClipEventReceiver clipReceiver_other = defendModel.GetComponent<WrestlerClipEventReceiver>();
        foreach (CharacterPropData prop in foundProps)
        {
            // PlayerToAttachProp A picks the attacker and B the defender. Any other value keeps
            // the model and receivers chosen for the previous prop, or the attacker for the first
            // prop.
            if(prop.PlayerToAttachProp == "A")
            {
                model = attackModel;
                clipReceiver = attackModel.GetComponent<WrestlerClipEventReceiver>();
                clipReceiver_other = defendModel.GetComponent<WrestlerClipEventReceiver>();
            }
            else if(prop.PlayerToAttachProp == "B")
            {
                model = defendModel;
                clipReceiver = defendModel.GetComponent<WrestlerClipEventReceiver>();
                clipReceiver_other = attackModel.GetComponent<WrestlerClipEventReceiver>();
            }


            GameObject attachBone;
            // An empty bone name attaches the prop to the model root. A bone that cannot be found
            // leaves attachBone null, and the prop is then skipped.
            if (prop.BoneToAttach == string.Empty)
            {
                attachBone = model.gameObject;
            }
            else
            {
                attachBone = model.gameObject.FindInChildren(prop.BoneToAttach);
            }

            if (LORNETIAResourceManager.Instance.LoadSSFromODB())
            {
                yield return prop.LoadODBAssetBundleAsync();
            }

            // The prop is always read as an OnDemandBundle from the prop's cachedBundle, even
            // outside on-demand mode.
            UnityEngine.Object propPrefab = LORNETIAResourceManager.Instance.LoadResource(prop.cachedBundle, "Props/" + prop.Prefab + "/" + prop.Prefab, AssetBundleType.OnDemandBundle);
            if (propPrefab != null && attachBone != null)
            {
                GameObject game_object = (GameObject)attachBone.InstantiateAsChild(propPrefab);
                // The transform is zeroed, then set to the prop's own rotation and position
                // relative to the bone, with unit local scale.
                game_object.transform.localPosition = new Vector3(0, 0, 0);
                game_object.transform.localRotation = new Quaternion(0, 0, 0, 0);
                game_object.transform.localRotation = Quaternion.Euler(prop.Rotation);
                game_object.transform.localPosition = prop.Position;
                game_object.transform.localScale = Vector3.one;

                // Props with a colour-control effect take the hue shift configured on the model
                // they are attached to.
                if(game_object.GetComponent<FX_ColorControl>())
                {
                    //check for color adjust for this particular toy
                    float vfxAdjust = model.GetComponent<CharacterCustomSetting>().VFXColorH_Adjust;
                    FX_ColorControl ccControl = game_object.GetComponent<FX_ColorControl>();
                    ccControl.ColorH_Adjust = vfxAdjust;
                    ccControl.SetupAdjustedColor();
                }


                if (clipReceiver != null)
                {
                    clipReceiver.isSubmission = (isSubmission == false) ? false : true;
                    //add clip event name
                    string clipEvent = prop.ClipEventString;
                    // The dictionary key is ClipEventString, or the prop ID when that is empty. A
                    // second prop with the same key replaces the first, so only the newest object
                    // is reachable through that event.
                    if (string.IsNullOrEmpty(prop.ClipEventString))
                    {
                        clipEvent = prop.ID;
                    }

                    if (clipReceiver.BattlePropsDict.ContainsKey(clipEvent))
                    {
                        clipReceiver.BattlePropsDict[clipEvent] = game_object;
                    }
                    else
                    {
                        clipReceiver.BattlePropsDict.Add(clipEvent, game_object);
                    }
                }

                // Props that wait for a trigger start hidden unless they are marked pre-turned-on.
                // All other props show at once.
                if(prop.NeedTrigger && !prop.PreTurnedOn)
                {
                    game_object.SetActive(false);
                }
                else
                {
                    game_object.SetActive(true);
                }

                // Any child of the model named by MeshToHide is switched off.
                var mesh = model.gameObject.FindInChildren(prop.MeshToHide);
                if (mesh != null)
                {
                    mesh.SetActive(false);
                }
            }
        }

        //add callback code to clear out dictionary if it is not submission
        onAnimSequenceFinished += () =>
        {
            // The lambda reads the receivers as they stood after the last prop. Every branch
            // assigns the attacker's and the defender's receivers in one order or the other, so
            // both fighters are cleared either way.
            if (!isSubmission)
            {
                clipReceiver.ClearPropDict();
                clipReceiver_other.ClearPropDict();
            }
        };
    }

    /// <summary>
    /// Debug driver that sets Ability_Index, Player_ID and the turn parameters on both fighters and
    /// the camera, then fires trigger. Victory triggers drop the losing fighter 100 units, play
    /// Victory_A and Victory_Cam, expand the camera and hide the battle HUD and the PZGame object.
    /// Reset triggers undo that and return both fighters to Idle at their local origin. Any other
    /// trigger is fired on all three animators as given.
    /// </summary>
    public void DebugAnimTrigger(string trigger, bool isForP1, int AbilityIndex)
    {
        // Player_ID comes from each model's own id field rather than from its slot.
        int[] player_index = { Wrestlers[0].id, Wrestlers[1].id };
        Animator[] animators = { Wrestlers[0].animator, Wrestlers[1].animator, MisaFen.Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim };

        foreach (var animator in animators)
        {
            animator.SetFloat("Ability_Index", AbilityIndex);    //Separate from below.
        }

        for (int i = 0; i < player_index.Length; i++)
        {
            animators[i].SetFloat("Ability_Index", AbilityIndex);
            animators[i].SetInteger("Player_ID", player_index[i]);
        }

        if (isForP1)
        {
            // Turn_ID 0 marks the acting side and 1 the other, matching UpdateMechanimTurnIndex.
            // The camera gets the acting side's index in Player_Turn_ID.
            animators[0].SetInteger("Turn_ID", 0);
            animators[1].SetInteger("Turn_ID", 1);

            animators[2].SetInteger("Player_Turn_ID", 0);
        }
        else
        {
            animators[0].SetInteger("Turn_ID", 1);
            animators[1].SetInteger("Turn_ID", 0);

            animators[2].SetInteger("Player_Turn_ID", 1);
        }

        if (trigger.Contains("Victory"))
        {
            if (isForP1)
            {
                // The loser is moved 100 units down for the victory shot. Reset puts both fighters
                // back at their local origin.
                Wrestlers[1].transform.SetLocalPositionY(-100f);
                animators[2].SetFloat("Cam_Player_ID", 0);
            }
            else
            {
                Wrestlers[0].transform.SetLocalPositionY(-100f);
                animators[2].SetFloat("Cam_Player_ID", 1);
            }

            for (int i = 0; i < 2; i++)
            {
                animators[i].SetTrigger("Victory_A");
            }
            animators[2].SetTrigger("Victory_Cam");
            MisaFen.Singleton<WrestlerFightCamera>.Instance.ExpandBattleCamera();

            MisaFen.Singleton<BattleHudController>.Instance.gameObject.SetActive(false);
            PZGame.Instance.gameObject.SetActive(false);
        }
        else if (trigger.Contains("Reset"))
        {
            MisaFen.Singleton<WrestlerFightCamera>.Instance.RestoreBattleCamera();
            MisaFen.Singleton<BattleHudController>.Instance.gameObject.SetActive(true);
            PZGame.Instance.gameObject.SetActive(true);

            for (int i = 0; i < 2; i++)
            {
                animators[i].SetTrigger("Idle");
                Wrestlers[i].transform.localPosition = new Vector3(0, 0, 0);
            }

            animators[2].SetFloat("Cam_Player_ID", 0);
            animators[2].SetTrigger("Idle_Cam");
        }
        else
        {
            foreach (var animator in animators)
            {
                animator.SetTrigger(trigger);
            }
        }
    }

    /// <summary>
    /// Writes the ability index as both a float (Ability_Index) and an int (Ability_ID) on the
    /// attacker, the defender and the camera align node, and fires trigger on each. A null fighter
    /// animator is skipped, but the camera is always driven. Sub_Start_Type is written on all three
    /// only when sub_start_index is 0 or more, so abilities leave whatever value the last
    /// submission set.
    /// </summary>
    void ProcessAnimTriggerReference(string trigger, Animator attackerAnim, Animator defenderAnim, int anim_index, bool use_env = false, int sub_start_index = -1)
    {
        if (attackerAnim != null)
        {
            attackerAnim.SetFloat("Ability_Index", anim_index);
            attackerAnim.SetInteger("Ability_ID", anim_index);
            attackerAnim.SetTrigger(trigger);
        }

        if (defenderAnim != null)
        {
            defenderAnim.SetFloat("Ability_Index", anim_index);
            defenderAnim.SetInteger("Ability_ID", anim_index);
            defenderAnim.SetTrigger(trigger);
        }

        CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
        camAtts.CamAlignNodeAnim.SetFloat("Ability_Index", anim_index);
        camAtts.CamAlignNodeAnim.SetInteger("Ability_ID", anim_index);
        camAtts.CamAlignNodeAnim.SetTrigger(trigger);

        if (sub_start_index >= 0)
        {
            if (attackerAnim != null)
            {
                attackerAnim.SetInteger("Sub_Start_Type", sub_start_index);
            }

            if (defenderAnim != null)
            {
                defenderAnim.SetInteger("Sub_Start_Type", sub_start_index);
            }

            camAtts.CamAlignNodeAnim.SetInteger("Sub_Start_Type", sub_start_index);
        }
    }

    /// <summary>
    /// Writes every int and float parameter carried by the info, then fires its trigger. A null
    /// animator does nothing.
    /// </summary>
    void PlayAnim(AnimTriggerInfo info)
    {
        if (info.animator == null)
        {
            return;
        }

        if (info.IntParams.Count > 0)
        {
            foreach (KeyValuePair<string, int> kvp in info.IntParams)
            {
                info.animator.SetInteger(kvp.Key, kvp.Value);
            }
        }

        if (info.FloatParams.Count > 0)
        {
            foreach (KeyValuePair<string, float> kvp in info.FloatParams)
            {
                info.animator.SetFloat(kvp.Key, kvp.Value);
            }
        }
        
        info.animator.SetTrigger(info.trigger_name);
    }

    /// <summary>
    /// Applies a combo variation only when var is above -1, so passing -1 keeps the animator's
    /// current variation. The trigger fires either way.
    /// </summary>
    void PlayAnim(Animator anim, string triggerName, float @var)
    {
        if (anim == null)
        {
            return;
        }

        if (@var > -1)
        {
            SetComboVariation(anim, @var);
        }

        anim.SetTrigger(triggerName);
    }

    /// <summary>
    /// Writes the variation as Combo_Var and, truncated, as Var_ID: 2.0 gives 2 and 1.7 would give
    /// 1.
    /// </summary>
    void SetComboVariation(Animator anim, float @var)
    {
        if (anim == null)
        {
            return;
        }

        string varName = "Combo_Var";
        anim.SetFloat(varName, @var);
        anim.SetInteger("Var_ID", (int)@var);
    }

    /// <summary>
    /// Copies the attacker's variation into the camera's Attacker_Var float. Nothing is triggered.
    /// </summary>
    public void SetAttackerVariationToCamera(float @var)
    {
        CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
        string varName = "Attacker_Var";
        camAtts.CamAlignNodeAnim.SetFloat(varName, @var);
    }

    /// <summary>
    /// Camera trigger names are the move trigger plus _Cam, so Strike becomes Strike_Cam, and the
    /// same variation rule as for the fighters applies.
    /// </summary>
    void TriggerCam(string triggerName, float @var)
    {
        CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
        PlayAnim(camAtts.CamAlignNodeAnim, triggerName + "_Cam", @var);
    }

    /// <summary>
    /// Only raises a flag. Listeners run from Update on a later frame, so several calls in one
    /// frame still fire them once.
    /// </summary>
    public void OnAnimSequenceCompleted()
    {
        mIsAnimSequenceFinished = true;
    }
    #endregion Triggers, Animation Triggers
                       
    #region Indexing
    /// <summary>
    /// Writes ExtraTurn on each fighter only when the value differs. The loop stops at the first
    /// empty slot, so a null slot 0 also skips slot 1.
    /// </summary>
    public void BroadcastExtraTurn(bool flag)
    {
        for(int i = 0; i < Wrestlers.Length; i++)
        {
            if(Wrestlers[i] == null)
            {
                break;
            }

            Animator animtor = Wrestlers[i].animator;
            if (animtor != null && animtor.GetBool("ExtraTurn") != flag)
            {
                animtor.SetBool("ExtraTurn", flag);
            }
        }
    }

    /// <summary>
    /// Starts a charge only when the current mover's base layer is in M_Idle. The mover gets
    /// Charge_Type 0 and the other side 1, both fire Charge_Trigger, and the camera is told as
    /// well. If the mover is busy, nothing fires, not even on the camera.
    /// </summary>
    public void SetChargeTrigger()
    {
        int curIndex = WPGame.Instance.GetCurrentPlayerIndex();
        int oppIndex = (curIndex == 0) ? 1 : 0;

        Animator curAnimator = Wrestlers[curIndex].animator;
        if (curAnimator == null || !curAnimator.GetCurrentAnimatorStateInfo(0).IsName("M_Idle"))
        {
            return;
        }

        curAnimator.SetFloat("Charge_Type", 0);
        curAnimator.SetTrigger("Charge_Trigger");

        Animator opponentAni = Wrestlers[oppIndex].animator;
        if (opponentAni != null)
        {
            opponentAni.SetFloat("Charge_Type", 1);
            opponentAni.SetTrigger("Charge_Trigger");
        }
		
        MisaFen.Singleton<WrestlerFightCamera>.Instance.SetChargeTrigger();
    }

    /// <summary>
    /// Fighters store the tier minus one in both Tier_Index and Tier_ID, so tier 3 becomes 2, while
    /// the camera receives the tier unchanged. The loop stops at the first empty slot.
    /// </summary>
    public void RegisterTierIndex(int tier)
    {
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            if (Wrestlers[i] == null)
            {
                break;
            }

            Animator animtor = Wrestlers[i].animator;
            if (animtor == null) continue;

            animtor.SetFloat("Tier_Index", tier - 1);    //Separate from below.
            animtor.SetInteger("Tier_ID", tier - 1);
        }
        MisaFen.Singleton<WrestlerFightCamera>.Instance.RegisterTierIndex(tier);

    }

    /// <summary>
    /// For every member of both teams, writes the team index as Player_Index and Player_ID, the
    /// character type and the opponent's type, and mirrors the type to the camera as P1_Char_Type
    /// or P2_Char_Type. Types come from WPGame.Players by team index rather than from the member,
    /// so all members of a team get the same values. With usingTag the member's existing
    /// Character_Type is kept; PlayTagSwitch relies on this after setting it on the entering model.
    /// </summary>
    public void UpdateMechanimPlayerIndex(bool set_idle = false, bool usingTag = false)
    {
        Animator CamAlignNodeAnim = MisaFen.Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim;

        for (int i = 0; i < WrestlersByType.Length; i++)
        {
            for (int j = 0; j < WrestlersByType[i].Count; j++)
            {
                Animator animator = WrestlersByType[i][j].animator;
                if (animator == null)
                {
                    continue;
                }

                animator.SetFloat("Player_Index", i);      //Separate from below.
                animator.SetInteger("Player_ID", i);

                float character_type = animator.GetFloat("Character_Type");
                if (!usingTag)
                {
                    character_type = GetCharacterType(i);

                    // corner check flag for order change
                    // due to not all characters have suplex stomp set, making default as japan
                    if (character_type == 2) {
                        character_type = 0;
                    }

                    animator.SetFloat("Character_Type", character_type);    //Separate from below.
                    animator.SetInteger("Character_Type_Index", (int)character_type);
                }

                // This receiver belongs to the team's Wrestlers slot, not to the member being
                // processed, so on a larger team it is written once per member and ends with the
                // last member's value.
                Wrestlers[i].gameObject.GetComponent<WrestlerClipEventReceiver>().Character_Type = character_type; 
                int oppIndex = (i == 0) ? 1 : 0;
                // The opposing team's type is folded the same way, so a Jaeger or unlisted
                // opponent reads 0 and a Kaiju reads 1.
                float opponent_character_type = GetCharacterType(oppIndex);
                // corner check flag for order change
                // due to not all characters have suplex stomp set, making default as japan
                if (opponent_character_type == 2)
                {
                    opponent_character_type = 0;
                }

                animator.SetFloat("Opponent_Type", opponent_character_type);    //Separate from below.

                Wrestlers[i].GetIndexStatus();
                Wrestlers[i].gameObject.GetComponent<WrestlerClipEventReceiver>().Character_SS_ID = WPGame.Instance.Players[i].Wrestler.Form.SSGroup.ID;

                string varName = "P" + (i + 1) + "_Char_Type";
                CamAlignNodeAnim.SetFloat(varName, character_type);
            }
        }
    }


    //debug for index
    public void PrintCurrentIndexStatus(GameState state)
    {
        // Builds a report of each fighter's player and idle index parameters. Every Wrestlers slot
        // must be non-null, though a null animator is skipped.
        string status = "EEEEE : CurrentIndexStatus is : " + state.ToString() + " \n";

        for (int i = 0; i < Wrestlers.Length; i++)
        {
            Animator animtor = Wrestlers[i].animator;
            if (animtor == null)
            {
                continue;
            }

            status = status + "current index for Wrestler " + i.ToString() + "\n";

            float player_id = animtor.GetFloat("Player_Index");
            int player_int_id = animtor.GetInteger("Player_ID");

            float idle_type = animtor.GetFloat("Idle_Type");
            int idle_type_position = animtor.GetInteger("Idle_Type_Position");

            status = status + "Player_Index : " + player_id + "\n";
            status = status + "Player_ID : " + player_int_id + "\n";
            status = status + "Idle_Type : " + idle_type + "\n";
            status = status + "Idle_Type_Position : " + idle_type_position + "\n";
        }
    }

    //script checker
    public void EnsureIndexStatus(bool set_idle = false)
    {
        // Forces each fighter's Player_Index and Player_ID to its slot number and, when set_idle
        // is true, Idle_Type and Idle_Type_Position as well. Values that are already correct are
        // not rewritten.
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            Animator animtor = Wrestlers[i].animator;
            if (animtor == null)
            {
                continue;
            }

            float player_id = animtor.GetFloat("Player_Index");
            int player_int_id = animtor.GetInteger("Player_ID");

            float idle_type = animtor.GetFloat("Idle_Type");
            int idle_type_position = animtor.GetInteger("Idle_Type_Position");
            if (player_id != i)
            {
                animtor.SetFloat("Player_Index", i);
            }

            if (player_int_id != i)
            {
                animtor.SetInteger("Player_ID", i);
            }

            if (set_idle)
            {
                if (idle_type != i)
                {
                    animtor.SetFloat("Idle_Type", i);
                }

                if (idle_type_position != i)
                {
                    animtor.SetInteger("Idle_Type_Position", i);
                }
            }
        }
    }

    //reset mechanim for another instance
    public void ResetMechanimLayersForSize(int p1_index = -1, int p2_index = -1)
    {
        // A p1_index or p2_index of -1 selects the active fighter. Any other value picks that team
        // member from WrestlersByType.
        Animator animator_user;
        if (p1_index == -1)
        {
            animator_user = Wrestlers[0].animator;
        }
        else
        {
            animator_user = WrestlersByType[(int)PlayerType.User][p1_index].animator;
        }

        Animator animator_opponent;

        if (p2_index == -1)
        {
            animator_opponent = Wrestlers[1].animator;
        }
        else
        {
            animator_opponent = WrestlersByType[(int)PlayerType.Opponent][p2_index].animator;
        }


        // Sets every layer from 1 up, except UNUSED, to weight 0 on both animators, leaving base
        // layer 0 as it is. Layer numbers are taken to match the enum's values.
        if (animator_user != null || animator_opponent != null)
        {
            int count = System.Enum.GetValues(typeof(WrestlerLayerIndex)).Length;

            for (int i = 1; i < count; i++)
            {
                if (i == (int)WrestlerLayerIndex.UNUSED)
                {
                    continue;
                }

                if (animator_user != null)
                {
                    animator_user.SetLayerWeight(i, 0);
                }

                if (animator_opponent != null)
                {
                    animator_opponent.SetLayerWeight(i, 0);
                }
            }
        }
    }

    /// <summary>
    /// Resets every spawned model's local scale to 1.
    /// </summary>
    public void NormalizeAllWrestlerSizeTransform()
    {
        for (int i = 0; i < AllWrestlers.Count; i++)
        {
            AllWrestlers[i].gameObject.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Sends every team member after position 0 to the Empty_Reset state, and disables its animator
    /// when the base layer already reports that state. The loop bound comes from the team's player
    /// count, so WrestlersByType must hold at least that many models per team.
    /// </summary>
    public void EmptyResetNonActiveWrestlers()
    {
        for (int i = 1; i < MisaFen.Singleton<WPGame>.Instance.UserPlayers.Length; i++)
        {
            Animator anim = WrestlersByType[(int)PlayerType.User][i].animator;
            if (anim == null)
            {
                continue;
            }
            anim.Play("Empty_Reset");
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Empty_Reset"))
            {
                anim.enabled = false;
            }
        }
        for (int i = 1; i < MisaFen.Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
        {
            Animator anim = WrestlersByType[(int)PlayerType.Opponent][i].animator;
            if (anim == null)
            {
                continue;
            }
            anim.Play("Empty_Reset");
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Empty_Reset"))
            {
                anim.enabled = false;
            }
        }
    }
    #endregion Indexing

    #region Turn

    /// <summary>
    /// Marks player_index as the acting side with Turn_Index and Turn_ID 0 and the other side with
    /// 1, then passes the index to the camera. Any index other than 0 makes slot 0 the opponent.
    /// </summary>
    public void UpdateMechanimTurnIndex(int player_index)
    {
        int opponent_index = (player_index == 0) ? 1 : 0;
        Animator animatorPlayer = Wrestlers[player_index].animator;
        Animator animatorOpponent = Wrestlers[opponent_index].animator;

        if (animatorPlayer != null)
        {
            animatorPlayer.SetFloat("Turn_Index", 0);           //Separate from below.
            animatorPlayer.SetInteger("Turn_ID", 0);
        }

        if (animatorOpponent != null)
        {
            animatorOpponent.SetFloat("Turn_Index", 1);         //Separate from below.
            animatorOpponent.SetInteger("Turn_ID", 1);
        }

        MisaFen.Singleton<WrestlerFightCamera>.Instance.UpdateTurnID(player_index);
    }

    #endregion Turn

    #region Size
    /// <summary>
    /// Writes each player's body group as Size_Index and Size_ID. Players map to Wrestlers by
    /// index, so WPGame.Players must not have more entries than there are slots.
    /// </summary>
    public void UpdateMechanimSizeIndex()
    {
        for (int i = 0; i < WPGame.Instance.Players.Length; i++)
        {
            WrestlerItem wrestler = WPGame.Instance.Players[i].Wrestler;

            Animator animator = Wrestlers[i].animator;
            if (animator == null)
            {
                continue;
            }

            animator.SetFloat("Size_Index", (int)wrestler.Form.Group);
            animator.SetInteger("Size_ID", (int)wrestler.Form.Group);
        }
    }

    #endregion Size

    #region Switch

    public void UpdateWrestlerSwitch()
    {
        // Size is refreshed first, then player and character indices, with tag handling off.
        UpdateMechanimSizeIndex();
        UpdateMechanimPlayerIndex(false);
    }

    /// <summary>
    /// Fires the trigger on both fighters only. Unlike SetPinAlert, it does not check for a null
    /// slot.
    /// </summary>
    public void ForceTriggerAllWrestlers(string trigger)
    {
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            Animator animator = Wrestlers[i].animator;
            if (animator == null)
            {
                continue;
            }
            animator.SetTrigger(trigger);
        }
    }

    /// <summary>
    /// Sets Pin_Alert on the fighters up to the first empty slot, and always on the camera.
    /// </summary>
    public void SetPinAlert(bool flag)
    {
        for (int i = 0; i < Wrestlers.Length; i++)
        {
            if (Wrestlers[i] == null)
            {
                break;
            }

            Animator animtor = Wrestlers[i].animator;
            if (animtor == null)
            {
                continue;
            }
            animtor.SetBool("Pin_Alert", flag);
        }

        MisaFen.Singleton<WrestlerFightCamera>.Instance.SetPinAlert(flag);
    }

    /// <summary>
    /// Any player type other than User reads from the opponent team.
    /// </summary>
    float GetScaleDataFromWrestler(PlayerType player, int index)
    {
        if (player == PlayerType.User)
        {
            return WPGame.Instance.UserPlayers[index].Wrestler.Form.SizeScale;
        }

        return WPGame.Instance.OpponentPlayers[index].Wrestler.Form.SizeScale;
    }

    /// <summary>
    /// Reports the length of the clip currently overriding Gen_Victory_Dummy_01 on the given side's
    /// controller, or 0 when that slot has no override. The same key is used for both sides.
    /// </summary>
    public void GetVictoryAnimLength(PlayerType player, out float length)
    {
        WrestlerModel wrestler = Wrestlers[(int)player];
        Animator anim = wrestler.animator;
        var ctlr = (AnimatorOverrideController)anim.runtimeAnimatorController;
        var dummyClip = ctlr["Gen_Victory_Dummy_01"];

        if (dummyClip != null)
        {
            length = dummyClip.length;
        }
        else
        {
            length = 0.0f;
        }
    }

    /// <summary>
    /// Hides the losing side's renderers and clears its props, then shows the winner and fires
    /// Victory_A with Victory_Type 0 and the winner's player index. Fighter and camera get the same
    /// variation. On the camera, layer 1 is weighted up for an opponent win and set to 0 for a user
    /// win. The background spawn point is reset to no rotation.
    /// </summary>
    public void StartVictoryAnimation(PlayerType player, float variation)
    {
        WrestlerModel _wrestler = Wrestlers[(int)(!player)];
        WPGame.Instance.EnableWrestlerRenderers(_wrestler, false);
        _wrestler.GetComponent<WrestlerClipEventReceiver>().ClearPropDict();

        WrestlerModel wrestler = Wrestlers[(int)player];
        Animator anim = wrestler.animator;

        WPGame.Instance.EnableWrestlerRenderers(wrestler, true);

        //Changes are for victory highlight animations
        anim.SetInteger("Victory_Type", 0);
        anim.SetFloat("Player_Index", (int)player);
        anim.SetInteger("Player_ID", (int)player);
        anim.SetTrigger("Victory_A");

        SetComboVariation(anim, variation);

        CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();

        SetComboVariation(camAtts.CamAlignNodeAnim, variation);
        MisaFen.Singleton<WrestlerFightCamera>.Instance.StartVictoryAnimation();

        if (player == PlayerType.Opponent)
        {
            camAtts.CamAlignNodeAnim.SetLayerWeight(1, 100.0f);

        }
        else
        {
            camAtts.CamAlignNodeAnim.SetLayerWeight(1, 0.0f);
        }

        Quaternion cameraRot = Quaternion.identity;
        this.BackgroundSpawnPoint.localRotation = cameraRot;

        StagePropScript p = this.BackgroundSpawnPoint.GetComponentInChildren<StagePropScript>();
        if (p != null)
        {
            WrestlerData data;

            if (player == PlayerType.User)
            {
                data = WPGame.Instance.Players[0].Wrestler.Form;
            }
            else
            {
                data = WPGame.Instance.Players[1].Wrestler.Form;
            }
        }
    }

    public void DebugPreloadProps()
    {
    }

    #endregion

    /// <summary>
    /// Hides the Ability_Prop object directly under each spawned model. Transform.Find without a
    /// path only checks direct children, so deeper props are untouched; FindAbilityProp searches
    /// the whole tree.
    /// </summary>
    public void InitAbilityProp()
    {
        for (int i = 0; i < AllWrestlers.Count; i++)
        {
            Transform ability_prop = AllWrestlers[i].transform.Find("Ability_Prop");
            if (ability_prop != null)
            {
                ability_prop.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Deactivates descendants, inactive ones included, and also the parent itself when its name
    /// matches. With contains, a name that contains name but not exception is hidden. In every mode
    /// an exact name match is hidden, even one that contains exception. An empty exception is
    /// contained in every name, so contains mode then hides only exact matches.
    /// </summary>
    public void HideChildObject(Transform parent, string name, string exception, bool contains = false)
    {
        var children = parent.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < children.Length; i++)
        {
            if (contains && children[i].name.Contains(name) && !children[i].name.Contains(exception))
            {
                children[i].gameObject.SetActive(false);
            }
            else if (children[i].name == name)
            {
                children[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Depth-first search of the children in sibling order that returns the first Ability_Prop
    /// found at any depth, or null. The node passed in is not tested itself.
    /// </summary>
    public Transform FindAbilityProp(Transform target_transform)
    {
        IEnumerator iter = target_transform.GetEnumerator();
        while (iter.MoveNext())
        {
            Transform _child = (Transform)iter.Current;

            // is child named Ability_Prop?
            if (_child.name == "Ability_Prop")
            {
                return _child;
            }

            // childed to child has Ability_Prop?
            Transform _child_or_child = FindAbilityProp(_child);
            if (_child_or_child != null)
            {
                return _child_or_child;
            }
        }
        return null;
    }

    #region TO REFACTOR
    /// <summary>
    /// Runs a tag switch or, when the switch comes from an elimination, a death switch. The exiting
    /// model plays &lt;kind&gt;_Switch_Exit or is sunk out of place. The entering model is shown
    /// with its character type set and plays &lt;kind&gt;_Switch_Enter, the opponent plays
    /// &lt;kind&gt;_Switch_Stay and the camera plays &lt;kind&gt;_Switch_Cam, as in
    /// Tag_Switch_Enter. The exiting model's renderers are hidden only once the sequence finishes.
    /// </summary>
    public void PlayTagSwitch(WPGame.TagData _tagdata, WrestlerModel exiting_char, WrestlerModel entering_char, WrestlerModel opponent_char)
    {
        string kind = (_tagdata.isFromElimination == false) ? "Tag" : "Death";

        PlayerType currentplayer = _tagdata.playerType;

        Dictionary<string, int> additionalInt = new Dictionary<string, int>();

        AnimTriggerInfo _animtriggerinfo = new AnimTriggerInfo(exiting_char.animator, currentplayer, kind + "_Switch_Exit", additionalInt);
        if (_tagdata.isFromElimination == false)
        {
            // exit animation
             PlayWrestlerAnimsNew(_animtriggerinfo);
        }
        else
        {
            // just to the floor wrestler
            MoveDeadBodyIntoGround(exiting_char);
        }

        WPGame.Instance.EnableWrestlerRenderers(entering_char, true);

        int index = 0;
        // The entering model's position in AllWrestlers is used as its player index; if the model
        // appears twice, the last position wins. If it is absent, the index stays 0.
        for (int i = 0; i < AllWrestlers.Count; i++)
        {
            if (AllWrestlers[i] == entering_char)
            {
                index = i;
            }
        }

        PlayerState player = WPGame.Instance.GetPlayer(index);

        //corner check flag for order change
        //due to not all characters have suplex stomp set, making default as japan
        string charType = player.Wrestler.Form.SSGroup.CharacterType.ToString();
        float isKaiju = GetCharacterType(charType);

        if (isKaiju == 2)
        {
            isKaiju = 0;
        }

        // Set here because the index update below runs with usingTag, which keeps the animator's
        // existing Character_Type instead of recomputing it.
        entering_char.animator.SetFloat("Character_Type", isKaiju);
        entering_char.animator.SetInteger("Character_Type_Index", (int)isKaiju);

        // enter animation
        _animtriggerinfo = new AnimTriggerInfo(entering_char.animator, currentplayer, kind + "_Switch_Enter", additionalInt);
        PlayWrestlerAnimsNew(_animtriggerinfo);

        // mech index update
        UpdateMechanimPlayerIndex(false, true);


        _animtriggerinfo = new AnimTriggerInfo(opponent_char.animator, !currentplayer, kind + "_Switch_Stay", additionalInt);
        PlayWrestlerAnimsNew(_animtriggerinfo);

        CamAttributes camAtts = MisaFen.Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
        _animtriggerinfo = new AnimTriggerInfo(camAtts.CamAlignNodeAnim, currentplayer, kind + "_Switch_Cam", additionalInt);
        PlayWrestlerAnimsNew(_animtriggerinfo);

        onAnimSequenceFinished += () =>
        {
            WPGame.Instance.EnableWrestlerRenderers(exiting_char, false);
        };
    }

    /// <summary>
    /// Tweens the eliminated model over one second, easing in, to a point 100 units below the
    /// global spawn point.
    /// </summary>
    void MoveDeadBodyIntoGround(WrestlerModel exiting_char)
    {
        Vector3 dest = Singleton<WrestlerFightController>.Instance.GlobalSpwanPoint.position;
        dest.y -= 100.0f;
        float duration = 1f;

        Hashtable hash = new Hashtable();
        hash.Add("position", dest);
        hash.Add("time", duration);
        hash.Add("easeType", iTween.EaseType.easeInCubic);
        iTween.MoveTo(exiting_char.gameObject, hash);
    }


    /// <summary>
    /// Coroutine that sinks the exiting model to 100 units below the spawn point over two seconds
    /// and then ends the sequence. On the next frame it drops the entering model by 100 units and
    /// raises it to the spawn point over one second, then waits another two seconds. Listeners on
    /// the sequence-finished event therefore run between the two moves.
    /// </summary>
    public IEnumerator TEMP_PlayerInOut(WrestlerModel exiting_char, WrestlerModel entering_char)
    {
        Vector3 dest = Singleton<WrestlerFightController>.Instance.GlobalSpwanPoint.position;
        dest.y -= 100.0f;
        float duration = 2f;

        Hashtable hash = new Hashtable();
        hash.Add("position", dest);
        hash.Add("time", duration);
        hash.Add("easeType", iTween.EaseType.easeInCubic);
        iTween.MoveTo(exiting_char.gameObject, hash);

        yield return new WaitForSeconds(duration);

        OnAnimSequenceCompleted();

        yield return null;

        entering_char.transform.SetLocalPositionY(entering_char.transform.position.y - 100.0f);

        dest.y += 100.0f;
        hash = new Hashtable();
        hash.Add("position", dest);
        hash.Add("time", 1.0f);
        hash.Add("easeType", iTween.EaseType.easeOutCubic);
        iTween.MoveTo(entering_char.gameObject, hash);

        yield return new WaitForSeconds(duration);
    }

    #endregion

    #region External

    /// <summary>
    /// Sets every Animator found in the scene, the camera's included, to 0.1 speed or back to 1.
    /// FindObjectsOfType skips inactive objects, so animators activated later keep their own speed.
    /// </summary>
    public void SuperSlowMo(bool _enable)
    {
        float delta = (_enable == true) ? 0.1f : 1f;

        Animator[] animators = (Animator[])GameObject.FindObjectsOfType(typeof(Animator));

        foreach (Animator ani in animators)
        {
            ani.speed = delta;
        }
    }

    /// <summary>
    /// Flash cycle time in seconds, plus the outline colour and width used while flashing. Turning
    /// the flash off restores the colour and width from the two public fields below, so they must
    /// hold the material's values beforehand.
    /// </summary>
    public float outlineFlashDuration = 0.7f;
    public Color outlineFlashColor = Color.red;
    public float outlineFlashThickness = 100.0f;

    bool isOutlineFlashing = false;
    public Color matOriginalOutlineColor;
    public float matOriginalOutlineWidth;

    /// <summary>
    /// Turns the outline flash for one side on or off. If any renderer's material lacks
    /// _OutlineColor or _Outline, the call does nothing. Enabling sets the flash colour and
    /// thickness and starts FlashRoutine. Disabling stops every running routine through the shared
    /// flag and restores the stored colour and width. Reading Renderer.material gives each renderer
    /// its own material instance, so only this model is affected.
    /// </summary>
    public void FlashOutline(bool _enable, PlayerType _player)
    {
        WrestlerModel model = MisaFen.Singleton<WrestlerFightController>.Instance.Wrestlers[(int)_player];

        foreach (Renderer r in model.renderers)
        {
            if (!(r.material.HasProperty("_OutlineColor") && r.material.HasProperty("_Outline")))
            {
                return;
            }
        }


        if (_enable)
        {

            foreach (Renderer r in model.renderers)
            {
                r.material.SetColor("_OutlineColor", outlineFlashColor);
                r.material.SetFloat("_Outline", outlineFlashThickness);
            }

            isOutlineFlashing = true;
            StartCoroutine(FlashRoutine(model));
        }
        else
        {

            isOutlineFlashing = false;
            foreach (Renderer r in model.renderers)
            {
                r.material.SetColor("_OutlineColor", matOriginalOutlineColor);
                r.material.SetFloat("_Outline", matOriginalOutlineWidth);
            }
        }
    }

    /// <summary>
    /// Swings the outline colour back and forth between red and black while isOutlineFlashing stays
    /// true. timeElapsed climbs by frame time up to outlineFlashDuration, then falls back to 0.
    /// With 0.7 seconds, the colour is halfway at 0.35 seconds, and a full red-black-red cycle
    /// takes about 1.4 seconds. Enabling twice starts two routines, both of which run until the
    /// next disable.
    /// </summary>
    IEnumerator FlashRoutine(WrestlerModel model)
    {
        foreach (Renderer r in model.renderers)
        {
            if (!(r.material.HasProperty("_OutlineColor")))
            {
                yield break;
            }
        }

        bool increment = true;
        float timeElapsed = 0.0f;

        while (isOutlineFlashing == true)
        {
            Color currentColor = Color.Lerp(Color.red, Color.black, timeElapsed / outlineFlashDuration);
            foreach (Renderer r in model.renderers)
            {
                r.material.SetColor("_OutlineColor", currentColor);
            }

            if (increment)
            {
                timeElapsed += Time.deltaTime;
            }
            else
            {
                timeElapsed -= Time.deltaTime;
            }

            if (timeElapsed >= outlineFlashDuration)
            {
                timeElapsed = outlineFlashDuration;
                increment = false;
            }
            else if (timeElapsed <= 0)
            {
                timeElapsed = 0;
                increment = true;
            }

            yield return null;
        }

    }
    #endregion

    /// <summary>
    /// Fires the sequence-finished listeners once the flag is set. While the tutorial is paused the
    /// flag waits. The event is copied and cleared before the call, so listeners added during the
    /// callbacks, for example by a new sequence, belong to the next completion instead of firing
    /// now or being wiped.
    /// </summary>
    void Update()
    {
        if (WPGame.tutorialPause)
        {
            return;
        }

        if (mIsAnimSequenceFinished == true)
        {
            mIsAnimSequenceFinished = false;
            if (onAnimSequenceFinished != null)
            {
                EventDelegate.Callback temp = onAnimSequenceFinished;
                onAnimSequenceFinished = null;
                temp();
            }
        }
    }
}
