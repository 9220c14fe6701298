/*
 * Builds the battle tray of ability fill tiles for one player and opens the ability popup from it.
 * Populate destroys any earlier tiles and instantiates one per non-null ability under the slot of
 * the same index, hiding slots with nothing to show. ShowNonDefensiveAbilities later walks the
 * ability set in the same order to toggle those tiles. OnAbilityButtonClicked queues the popup
 * screen once a chain of game-state checks passes, storing the player type under
 * AbilityPopupController's key.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using MisaFen;
using LORNETIA;

public class AbilityTrayScript : MonoBehaviour
{

    public GameObject FillTilePrefab;
    public Transform[] AbilitySlots;

    [HideInInspector]
    public List<AbilityFillTileScript> TileScripts = new List<AbilityFillTileScript>();

    /// <summary>
    /// Static, so one flag covers every tray; each Awake resets it to false, and while it is true
    /// OnAbilityButtonClicked returns at once.
    /// </summary>
    static public bool abilityPopupDisabled = false;

    PlayerType player;

    // Use this for initialization
    void Awake()
    {
        abilityPopupDisabled = false;

        FillTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(FillTilePrefab) as GameObject;
    }

    // Use this for initialization
    void Start()
    {
    }

    public void Populate(PlayerType p)
    {
        player = p;

        foreach (AbilityFillTileScript t in TileScripts)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
        TileScripts.Clear();

        {
            var abilities = Singleton<WPGame>.Instance.Players[(int)player].AbilitySet;

            for (int i = 0; i < AbilitySlots.Length; i++)
            {
                // Slots past the end of the ability set or holding null are deactivated, so there
                // can be more slots than abilities.
                bool spawn = i < abilities.Count && abilities[i] != null;

                AbilitySlots[i].gameObject.SetActive(spawn);
                if (!spawn)
                    continue;

                GameObject tileObj = AbilitySlots[i].InstantiateAsChild(FillTilePrefab);
                AbilityFillTileScript tile = tileObj.GetComponent<AbilityFillTileScript>();
                tile.Init(abilities[i], i, player.IntValue, false, AbilityFillTileScript.UseType.abilityTray);
                TileScripts.Add(tile);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Defensive abilities always stay visible; the rest follow show. Tiles are matched to
    /// abilities in the order Populate created them, skipping null slots and abilities past
    /// the last slot, as Populate does.
    /// </summary>
    public void ShowNonDefensiveAbilities(bool show)
    {
        var abilities = Singleton<WPGame>.Instance.Players[(int)player].AbilitySet;

        // t counts tiles separately from slots; for abilities [A, null, B], i = 2 maps to
        // TileScripts[1].
        int t = 0;
        for (int i = 0; i < abilities.Count && i < AbilitySlots.Length; i++)
        {
            var ability = abilities[i];
            if (ability == null)
                continue;
            TileScripts[t++].gameObject.SetActive(ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.Defensive ? true : show);
        }
    }

    /// <summary>
    /// The checks run in this order: popup disabled flag, puzzle in Play state, a human player's
    /// turn, game accepting input, and no lock on this object's IgnoreButtonInput while a tutorial
    /// is active. The turn check accepts either human player's turn rather than looking at the
    /// player argument, which only picks whose abilities the popup shows.
    /// </summary>
    public void OnAbilityButtonClicked(int player)
    {
        if (abilityPopupDisabled)
            return;

        WPGame game = Singleton<WPGame>.Instance;

        if (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
            return;


        if (!(game.IsHuman(0) && game.GetCurrentGameState() == GameState.P1Turn) &&
            !(game.IsHuman(1) && game.GetCurrentGameState() == GameState.P2Turn))
        {
            return;
        }

        if (!game.CanAcceptUserInput(true, true, false))
            return;

        IgnoreButtonInput ignoreButtonInput = null;
        if (Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            ignoreButtonInput = gameObject.GetComponent(typeof(IgnoreButtonInput)) as IgnoreButtonInput;
            if (ignoreButtonInput != null)
            {
                if (ignoreButtonInput.Lock)
                    return;
            }
        }

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(AbilityPopupController.playerType, (PlayerType)player);

        Singleton<UIManager>.Instance.QueuePush(AbilityPopupController.prefabName, info);

        Singleton<BattleHudController>.Instance.HideGemInfo();
    }
}
