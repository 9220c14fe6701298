using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle: a player past the FTUE (auto_skip_tutorial) starts quest Q_Book_1_A_001 from
    /// the front end's Battle tab through the campaign list, the chapter's map, the quest's info
    /// and its fight prep screen (server StartMatch, LoadingScreen, BattleScene),
    /// then the board, the turns, the resurrection offer and the end of the match run on the
    /// stand-in; a cleared quest's quick sim from the map; and a new player's tutorial, its fights
    /// and steps through to the campaign.
    /// </summary>
    public class BattleTests : IDisposable
    {
        private const string QUEST = "Q_Book_1_A_001";

        private readonly GameServer.ServerHandle mServer = GameHost.StartServer();

        public void Dispose()
        {
            mServer.Stop();
        }

        private static GameState State
        {
            get { return WPGame.HasInstance ? WPGame.Instance.GetCurrentGameState() : GameState.LoadingData; }
        }

        /// <summary>
        /// Enters the front end past the FTUE with the default wrestlers and goes the player's way
        /// into the campaign's first quest: the bottom menu's Battle tab, PVE, the book's first
        /// chapter, its map (which selects the furthest open quest node and shows its info), Go,
        /// and the fight prep screen's start button; returns the server's account once the battle
        /// has loaded.
        /// </summary>
        private static GameServer.Player StartBattle()
        {
            GameHost.EnterFrontEnd();
            return StartBattleFromFrontEnd();
        }

        private static GameServer.Player StartBattleFromFrontEnd(bool tutorialEnds = false)
        {
            MapCylinderStackController map = OpenMap();
            if (tutorialEnds)
            {
                // The first map after the tutorial tells the server the tutorial has ended and,
                // once it answers, says so; the player closes the message.
                Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null), "no tutorial end message");
                Assert.Equal(LORNETIALocalization.Get("!!TUT_END_TITLE"), Singleton<SimplePopupController>.Instance.CurrentPopup.Title);
                Singleton<SimplePopupController>.Instance.PressButton(0);
            }
            Assert.True(GameHost.RunWall(() => map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && GameHost.Settled()), "no quest info");
            // The chapter's first node is open, the rest wait for it.
            Assert.Equal(MapProgression.Unlocked, MapCylinderController.Instance.GetQuestNode(QUEST).MapNodeData.ProgressionStatus);
            Assert.Equal(MapProgression.Locked, MapCylinderController.Instance.GetQuestNode("Q_Book_1_A_002").MapNodeData.ProgressionStatus);
            Assert.Equal(QUEST, map.eventInfoScreen.GetLastSelectedQuest().ID);
            map.eventInfoScreen.OnClickGo();

            Assert.True(GameHost.RunWall(() => UIManager.Instance.GetScreen<PVEPrepScreenController>() != null && GameHost.Settled(), 10), "no prep screen");
            PVEPrepScreenController prep = UIManager.Instance.GetScreen<PVEPrepScreenController>();
            Assert.Equal(QUEST, PlayerInfoScript.Instance.StateData.CurrentActiveQuest.ID);
            Assert.True(prep.StartButton.GetComponent<UnityEngine.UI.Button>().interactable, "start button off");

            prep.OnClickStartBattle();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance, 20), "battle scene not loaded");
            return System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
        }

        /// <summary>
        /// From the front end the player's way to the campaign's first chapter: the bottom menu's
        /// Battle tab, PVE, the book's first chapter, and its map (which then selects the furthest
        /// open quest node and shows its info).
        /// </summary>
        private static MapCylinderStackController OpenMap()
        {
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.FightModal), "battle tab");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is FightModeSelectController_R3 && GameHost.Settled()), "battle hub");
            ((FightModeSelectController_R3)UIManager.Instance.TopScreen()).OnClickPVE();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is ModeSelectPVEController && GameHost.Settled()), "campaign list");
            // One tile a book past the tutorial; the list opens on the player's book, expanded.
            PVEEventTileScript book = Assert.Single(UIManager.Instance.TopScreen().GetComponentsInChildren<PVEEventTileScript>());
            Assert.True(GameHost.RunWall(() => book.IsExpanded && !book.IsTweening), "book not expanded");
            book.GetChapter("League_Book_1_A").OnClickTile();

            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MapCylinderStackController && GameHost.Settled()), "map");
            MapCylinderStackController map = (MapCylinderStackController)UIManager.Instance.TopScreen();
            return map;
        }

        /// <summary>
        /// The board's own search gives a move that matches; the player drags one gem onto the
        /// other through the cell's pointer events, and the turn is taken.
        /// </summary>
        private static void DragAMatchingSwap(GemType gem = GemType.None)
        {
            PZGameBoard board = PZGameBoard.Instance;
            Assert.True(board.AreThereAnyPotentialMatches(true, true));
            GemMatch move = System.Linq.Enumerable.First(System.Linq.Enumerable.SelectMany(board.GetPossibleMatchList(), l => l), m => gem == GemType.None || m.ContainsGemType(gem));
            PZGameGridCell from = move.SwappedGridCells[0];
            PZGameGridCell to = move.SwappedGridCells[1];
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.pointerId = 0;
            from.OnPointerDown(data);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = to.block.gameObject };
            from.OnDrag(data);
            Assert.True(GameHost.RunWall(() => State != GameState.P1Turn, 5), "the swap was not taken");
        }

        /// <summary>
        /// The map's sidebar drops a link with under 30 seconds left (the server's clock 15 s
        /// before the gacha link's end, db_SidebarLinks 2037-12-31): its button goes, not shown
        /// empty.
        /// </summary>
        [Fact]
        public void TheMapsSidebarDropsALinkThatEndsWithinHalfAMinute()
        {
            GameHost.EnterFrontEnd();
            TFUtils.ServerTimeDiff = new DateTime(2037, 12, 30, 23, 59, 45) - DateTime.UtcNow;
            MapCylinderStackController map = OpenMap();
            Assert.True(GameHost.RunWall(() => map.sidebarController.GetComponentsInChildren<SidebarLinkButtonScript>(true).Length == 0, 5), "button kept");
        }

        [Fact]
        public void ABattleWithConsumablesTheAbilityTrayALootGemAndAGemMarkingAbilityRunsWithNoException()
        {
            GameHost.EnterFrontEnd();
            List<string> exceptions = GameHost.LoggedExceptions();
            GameServer.Player account = System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
            GameHost.SetCurrency("Consumable_Damage", 2);
            MapCylinderStackController map = OpenMap();
            Assert.True(GameHost.RunWall(() => map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && GameHost.Settled()), "no quest info");
            map.eventInfoScreen.OnClickGo();
            PVEPrepScreenController prep = null;
            Assert.True(GameHost.RunWall(() => (prep = UIManager.Instance.GetScreen<PVEPrepScreenController>()) != null && GameHost.Settled(), 10), "no prep screen");

            // The prep screen equips the held consumable and shows it; its button opens the slot
            // screen with the player's stock, and back returns to the prep screen.
            Assert.Equal("Consumable_Damage", PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs[0]);
            Assert.Equal(2, prep.consumableButton.consumableAttachPoints[0].GetComponentInChildren<ConsumableTileScript>().EquipAmount);
            prep.consumableButton.OnClickConsumables();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is ConsumablesSlotScript && GameHost.Settled()), "no slot screen");
            Assert.Equal("Consumable_Damage", ConsumableTileScript.SelectedTile.Consumable.ID);
            UIManager.Instance.TopScreen().Back();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == prep && GameHost.Settled()), "prep screen not back");

            // A link to the same quest, followed from the prep screen, opens its map and the
            // quest; the prep screen then has its opponent again and the match can start.
            DeepLinkManager.Instance.HandleOnDeepLinkRequested(new Uri("whiplash://dat.Action.quests/quest=" + QUEST), true);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MapCylinderStackController && GameHost.Settled()), "no map");
            map = (MapCylinderStackController)UIManager.Instance.TopScreen();
            Assert.True(GameHost.RunWall(() => map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && GameHost.Settled()), "no quest info");
            map.eventInfoScreen.OnClickGo();
            Assert.True(GameHost.RunWall(() => (prep = UIManager.Instance.GetScreen<PVEPrepScreenController>()) != null && GameHost.Settled(), 10), "no prep screen again");
            Assert.NotNull(PlayerInfoScript.Instance.StateData.OpponentWrestlers[0]);
            Assert.True(prep.StartButton.GetComponent<Button>().interactable, "start button off on the same quest");
            prep.OnClickStartBattle();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance && State == GameState.P1Turn, 20), "no user turn, state " + State);
            WPGame game = WPGame.Instance;
            // no pin ends the match before the steps below (the board and the AI are random)
            game.Players[0].cantBePinned = game.Players[1].cantBePinned = true;
            HUDPlayerAbilitiesController tray = BattleHudController.Instance.PlayerAbilitiesController;
            Assert.Equal(2, (int)game.Teams[0].Consumables[0].count);

            // A tap on an ability tile shows its flyout.
            tray.OnClickAbility(0);
            Assert.True(GameHost.RunWall(() => tray.isShowingFlyout(), 2), "no ability flyout");
            tray.CloseFlyouts();

            // The tray's consumables flyout uses one (the server takes it), and so does the use screen.
            int opponentHP = game.Players[1].HP;
            tray.OnClickConsumables();
            UnityEngine.Object.FindObjectOfType<HUDConsumableFlyoutTileScript>().OnClickConsumable();
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn && account.Currencies["Consumable_Damage"] == 1 && game.Players[1].HP < opponentHP, 20), "consumable not used, state " + State);
            BattleHudController.Instance.OnClickConsumables();
            ConsumablesUseController useScreen = null;
            Assert.True(GameHost.RunWall(() => (useScreen = UIManager.Instance.TopScreen() as ConsumablesUseController) != null && GameHost.Settled()), "no use screen");
            opponentHP = game.Players[1].HP;
            useScreen.OnClickUse();
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn && (int)game.Teams[0].Consumables[0].count == 0 && game.Players[1].HP < opponentHP, 20), "consumable not used, state " + State);
            Assert.Equal(0, account.Currencies["Consumable_Damage"]);

            // The special marks gems of its colour for destruction: tapped twice on the tray it is used.
            AbilityState special = game.Players[0].AbilitySet.Find(a => a.Item.Form.ID == "AB_Saber_Athena_Special");
            special.FillAbilityMeter(special.GetMaxFillAmount());
            int slot = game.Players[0].AbilitySet.IndexOf(special);
            opponentHP = game.Players[1].HP;
            tray.OnClickAbility(slot);
            GameHost.RunWall(() => tray.isShowingFlyout(), 2);
            tray.OnClickAbility(slot);
            Assert.True(GameHost.RunWall(() => State == GameState.P1Ability, 5), "no ability, state " + State);
            Assert.True(GameHost.RunWall(() => game.Players[1].HP < opponentHP && (State == GameState.P1Turn || State.ToString().StartsWith("P2")), 30), "the marked gems did no damage, state " + State);
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 30), "no user turn, state " + State);

            // A match of loot gems counts toward the loot gem bar.
            PZGameBoard board = PZGameBoard.Instance;
            Assert.True(board.AreThereAnyPotentialMatches(true, true));
            // the match's colour, its leading wildcard (Rainbow) gems skipped as the board's forced match does
            GemType matched = board.GetPossibleMatchList()[0][0].GetUniqueGemTypes().Find(t => t != GemType.Rainbow);
            foreach (PZGameGridCell cell in board.GetGridCells())
            {
                if (cell.block != null && cell.block.gemType == matched)
                {
                    cell.block.ChangeGemType(GemType.Loot);
                }
            }
            DragAMatchingSwap(GemType.Loot);
            Assert.True(GameHost.RunWall(() => (int)game.Teams[0].lootGemCount > 0 && State != GameState.P1PlayingMove, 30), "no loot gems, state " + State);

            // The tray's tiles populated again, as on a tag, keep the delay of their battle tweens.
            AbilityFillTileScript tile = tray.TileScripts[1];
            GameObject displaced = new GameObject("Displaced");
            displaced.transform.SetParent(tile.transform, false);
            TweenScale tween = displaced.AddComponent<TweenScale>();
            tile.DisplacedTweensForBattle = new[] { displaced.AddComponent<UITweenController>() };
            BattleHudController.Instance.PopulateMoveTiles(PlayerType.User);
            float delay = tween.delay;
            BattleHudController.Instance.PopulateMoveTiles(PlayerType.User);
            Assert.Equal(delay, tween.delay);

            Assert.Empty(exceptions);
        }

        [Fact]
        public void AIVersusAIBattleRunsFromStartMatchToAKnockoutAndEndsTheMatchOnTheServer()
        {
            GameServer.Player account = StartBattle();
            Assert.NotNull(account.OpenMatch);
            WPGame game = WPGame.Instance;
            // The game's own AI-vs-AI mode plays the user's side too.
            game.SetAIvsAI(true);

            HashSet<GameState> seen = new HashSet<GameState>();
            Assert.True(GameHost.RunWall(() =>
            {
                seen.Add(State);
                return State == GameState.P1Victory || State == GameState.P2Victory;
            }, 60), "no winner, state " + State);

            Assert.Contains(GameState.P1PlayingMove, seen);
            Assert.Contains(GameState.P2PlayingMove, seen);
            Assert.Equal(QUEST, PlayerInfoScript.Instance.StateData.CurrentActiveQuest.ID);
            PlayerState loser = State == GameState.P1Victory ? game.Players[1] : game.Players[0];
            // The loser was knocked out, or pinned until the pin count ran out.
            Assert.True((int)loser.HP == 0 || loser.pinCount > 0, "loser HP " + (int)loser.HP);

            // EndMatch reaches the server (which closes the open match) and its answer opens the
            // post-match screen (the screen's object is there from the victory banner on).
            Assert.True(GameHost.RunWall(() =>
            {
                PostMatchController screen = UnityEngine.Object.FindObjectOfType<PostMatchController>();
                return account.OpenMatch == null && screen != null && screen.PostMatchOpen;
            }, 15), "no EndMatch / post-match screen");
        }

        [Fact]
        public void APlayersSwapOnTheBoardMatchesDestroysRefillsAndDamagesTheOpponent()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PZGameBoard board = PZGameBoard.Instance;
            int cells = board.GetGridCellCount();
            Assert.Equal(cells, board.GetBlockCount());
            int opponentHP = game.Players[1].HP;

            HashSet<PZGameBlock> before = new HashSet<PZGameBlock>();
            foreach (PZGameGridCell cell in board.GetGridCells())
            {
                before.Add(cell.block);
            }
            DragAMatchingSwap();

            // The move has resolved once the turn passes on (to the opponent, or to the match's end).
            Assert.True(GameHost.RunWall(() => State.ToString().StartsWith("P2") || State == GameState.P1Victory || State == GameState.WaitForRetry, 20), "move not resolved, state " + State);
            Assert.True(game.MatchList.Count >= 1 || game.Players[1].HP < opponentHP);
            // The matched gems were destroyed and the board refilled from above with new ones.
            int spawned = 0;
            foreach (PZGameGridCell cell in board.GetGridCells())
            {
                if (cell.block != null && !before.Contains(cell.block))
                {
                    spawned++;
                }
            }
            Assert.True(spawned >= 3, "new gems " + spawned);
            Assert.Equal(cells, board.GetBlockCount());
            Assert.True(game.Players[1].HP < opponentHP, "no damage: " + game.Players[1].HP);
        }

        [Fact]
        public void TheCoachsHealthBonusAppliesInBattleAndTheUsersInfoPopupShowsTheSkinBoostsMoveDamageText()
        {
            GameHost.EnterFrontEnd();
            List<string> exceptions = GameHost.LoggedExceptions();
            // Horizon Brave coaches Saber Athena, who fights: db_Trainer Health_Perc 0.05.
            bool? coached = null;
            Multiplayer.Multiplayer.UpdateTrainers(SessionManager.Instance.theSession, new Dictionary<string, string[]> { { "W_Saber_Athena_3", new[] { "W_Horizon_Brave_3" } } }, (success, dict) => coached = success).Execute();
            Assert.True(GameHost.RunWall(() => coached == true), "not coached");
            StartBattleFromFrontEnd();
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PlayerState user = WPGame.Instance.Players[0];
            Assert.Equal(Mathf.CeilToInt(user.Wrestler.HP * 1.05f), (int)user.MaxHP);
            // The default skin counts toward db_SkinBoosts' SkinCount 1: Boost_Skin_Damage, +5%.
            BattleHudController.Instance.OnClickBoost_Player(0);
            Assert.True(GameHost.RunWall(() => UnityEngine.Object.FindObjectOfType<BattleSuperstarInfoBoostTileController>() != null && GameHost.Settled()), "no info popup");
            List<string> texts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(UnityEngine.Object.FindObjectsOfType<BattleSuperstarInfoBoostTileController>(), t => t.BoostText.text));
            Assert.Contains("+5% move damage", texts);
            Assert.Contains("+5% health", texts);
            Assert.DoesNotContain(texts, t => t.Contains("<"));
            // A percent buff's second value is a whole percent (a 30% chance to regain health).
            BuffData regen = new BuffData { Value = 0.1f, Value2 = 30 };
            regen.RegisterBuffData("Health_Regen_Perc");
            string regenText = "<val2>% chance: +<val1>% health";
            regen.ReplaceDescription(ref regenText);
            Assert.Equal("30% chance: +10% health", regenText);

            // Revived to full HP and winning at once, the user reports no damage taken for the
            // match: the HP it started from again is counted without the coach's bonus.
            GameServer.Player account = System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
            WPGame.Instance.ApplyDamage(user, 100);
            user.Resurrect();
            GameHost.WearDownTheOpponentsAndPlayTheFinisher(WPGame.Instance);
            Assert.True(GameHost.RunWall(() => (State == GameState.P1Victory || State == GameState.WaitForRetry) && account.OpenMatch == null, 30), "no win, state " + State);
            Assert.Equal(user.Wrestler.HP_BASE, GameServer.Blueprints.Int(GameServer.Game.Wrestler(account, "W_Saber_Athena_3"), "CurrentHP"));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void DamageFloorsHPAtZeroOrAtOneForAPlayerWhoCannotLoseAndHealingStopsAtMaxHP()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PlayerState opponent = game.Players[1];

            game.ApplyDamage(opponent, 100);
            Assert.Equal((int)opponent.MaxHP - 100, (int)opponent.HP);
            game.ApplyDamage(opponent, -1000000);
            Assert.Equal((int)opponent.MaxHP, (int)opponent.HP);
            game.ApplyDamage(opponent, (int)opponent.MaxHP + 500);
            Assert.Equal(0, (int)opponent.HP);

            game.ApplyDamage(opponent, -1000000);
            opponent.cantLose = true;
            game.ApplyDamage(opponent, (int)opponent.MaxHP + 500);
            Assert.Equal(1, (int)opponent.HP);
        }

        [Fact]
        public void AFullStrikeAbilityRunsItsTriggerScriptAndSpendsTheMeter()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            AbilityState strike = game.Players[0].AbilitySet[0];
            Assert.Equal("AB_Saber_Athena_Strike", strike.Item.Form.ID);
            Assert.False(strike.CanBeUsed());
            // As matches of its colour do, until the meter is full.
            strike.FillAbilityMeter(strike.GetMaxFillAmount());
            Assert.True(strike.CanBeUsed());
            int opponentHP = game.Players[1].HP;

            // Where the ability tray's tap ends: the ability sequence, which calls the trigger
            // script named by the ability's TriggerScriptData.
            BattleHudController.Instance.TriggerAbilitySequence(strike);
            Assert.True(GameHost.RunWall(() => State == GameState.P1Ability, 5), "no ability state, state " + State);
            Assert.True(GameHost.RunWall(() => State == GameState.P2Turn || State == GameState.P2AI || State == GameState.P2PlayingMove || State == GameState.P1Turn, 20), "ability not resolved, state " + State);
            Assert.Equal(0, (int)strike.CostFilled);
            Assert.True(game.Players[1].HP < opponentHP, "no damage: " + game.Players[1].HP);

            // On a later turn, with the opponent still held in a pin, the user's finisher: its
            // GenericPin finds the opponent pinned, and the board still resumes.
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 30), "no second user turn, state " + State);
            game.Players[1].BeginPin(3, GemType.Rainbow, 1000);
            AbilityState finisher = game.Players[0].AbilitySet.Find(a => a != null && a.IsFinisher());
            finisher.FillAbilityMeter(finisher.GetMaxFillAmount());
            BattleHudController.Instance.TriggerAbilitySequence(finisher);
            Assert.True(GameHost.RunWall(() => State == GameState.P1Ability, 5), "no finisher state, state " + State);
            Assert.True(GameHost.RunWall(() => State != GameState.P1Ability, 20), "the finisher at a pinned opponent never ended, state " + State);
        }

        [Fact]
        public void AFinisherPinsTheOpponentWhoThenKicksOutOrLosesTheMatchOnThePin()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            AbilityState finisher = game.Players[0].AbilitySet.Find(a => a.Item.Form.ID == "AB_Saber_Athena_Finisher");
            finisher.FillAbilityMeter(finisher.GetMaxFillAmount());
            Assert.True(finisher.CanBeUsed(), "finisher not ready");
            PlayerState opponent = game.Players[1];
            // The opponent's turn after a kickout can, in one long cascade, take all the user's HP
            // and pin the user, who then loses on the pin (the board and the AI are random).
            game.Players[0].cantBePinned = true;

            // Its trigger script (GenericPin) pushes the pin meter to the opponent's end; the
            // damage that follows starts the pin: three turns to kick out.
            BattleHudController.Instance.TriggerAbilitySequence(finisher);
            Assert.True(GameHost.RunWall(() => opponent.pinned, 20), "no pin, state " + State);
            Assert.Equal(1, (int)opponent.pinCount);
            Assert.Equal(3, (int)opponent.origPinnedCounter);

            // The opponent's turns run the pin down: it ends in a kickout, or in the user's win
            // with the opponent still standing.
            Assert.True(GameHost.RunWall(() => !opponent.pinned || State == GameState.P1Victory, 30), "pin not resolved, state " + State);
            if (State == GameState.P1Victory)
            {
                Assert.True((int)opponent.HP > 0);
            }
            else
            {
                Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn after the kickout, state " + State);
            }
        }

        /// <summary>
        /// Enters the front end with the given gates and wins the campaign's first quest: the
        /// opponent worn down to no HP and pinned by the user's finisher. Returns the account.
        /// </summary>
        private static GameServer.Player WinABattle(params string[] gates)
        {
            GameHost.EnterFrontEnd(gates);
            GameServer.Player account = System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
            StartBattleFromFrontEnd();
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            GameHost.WearDownTheOpponentsAndPlayTheFinisher(WPGame.Instance);
            Assert.True(GameHost.RunWall(() => State == GameState.P1Victory || State == GameState.WaitForRetry, 30), "no win, state " + State);
            return account;
        }

        [Fact]
        public void AfterAWinTheResultsScreenListsTheRewardsTheServerGrantedAndExitsToTheFrontEnd()
        {
            Dictionary<string, int> before = null;
            GameServer.Player account = WinABattle();
            before = new Dictionary<string, int>(account.Currencies);
            PostMatchController screen = null;
            Assert.True(GameHost.RunWall(() => (screen = UnityEngine.Object.FindObjectOfType<PostMatchController>()) != null
                && screen.PostMatchOpen && account.OpenMatch == null, 20), "no results screen");
            // The XP ranks the player up to 2: the count-up stops at the popup, which lists the
            // rank's rewards; once it is closed the count-up goes on to the advance button.
            PlayerRankupController rankup = null;
            Assert.True(GameHost.RunWall(() => (rankup = UIManager.Instance.TopScreen() as PlayerRankupController) != null && GameHost.Settled(), 30), "no rank-up popup");
            Dictionary<string, int> shown = new Dictionary<string, int>();
            foreach (ItemTileScript tile in rankup.GetComponentsInChildren<ItemTileScript>())
            {
                shown[tile.rewardEntry.GetItemID()] = tile.rewardEntry.Amount;
            }
            List<string> ranked = new List<string>(shown.Keys);
            Assert.Equal(new[] { "SoftCurrency", "HealthPack", "HardCurrency" }, ranked);
            rankup.Back();
            Transform advance = screen.transform.Find("Advance");
            Assert.True(GameHost.RunWall(() => advance.gameObject.activeInHierarchy, 30), "no advance button");

            // The XP tile, the guaranteed drop, the loot boxes and the rank-up popup show what
            // EndMatch granted.
            RewardTileScript xp = Assert.Single(screen.PVERewardTileGrid.GetComponentsInChildren<RewardTileScript>());
            Assert.Equal("PlayerRankXP", xp.Reward.ItemRewarded.GetItemID());
            Assert.Equal(110, xp.Reward.Amount);
            Assert.Equal(110, account.RankXP);
            List<RewardEntry> entries = new List<RewardEntry> { screen.GuaranteedItemSlot.GetComponentInChildren<CurrencyTileScript>().CurrencyReward };
            foreach (GachaContainerTileScript box in screen.LootedTileInGrid)
            {
                entries.Add(box.Entry);
            }
            foreach (RewardEntry entry in entries)
            {
                int amount;
                shown.TryGetValue(entry.GetItemID(), out amount);
                shown[entry.GetItemID()] = amount + entry.Amount;
            }
            Assert.NotEmpty(screen.LootedTileInGrid);
            foreach (KeyValuePair<string, int> pair in account.Currencies)
            {
                int was, seen;
                before.TryGetValue(pair.Key, out was);
                shown.TryGetValue(pair.Key, out seen);
                Assert.True(pair.Value - was == seen, pair.Key + ": granted " + (pair.Value - was) + ", shown " + seen);
            }

            screen.OnClickExit();
            Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && GameHost.Settled(), 30), "front end not back");
            // The closed rank-up is not shown again, and the client holds what the server does.
            Assert.Null(UIManager.Instance.GetScreen<PlayerRankupController>());
            foreach (string id in ranked)
            {
                Assert.Equal(account.Currencies[id], PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(id));
            }
        }

        [Fact]
        public void WithGateR16TheResultsFlowSendsEndMatchRevealsTheRewardsAndContinuesToTheFrontEnd()
        {
            GameServer.Player account = WinABattle("r16");
            PostMatchController_r16 screen = null;
            Assert.True(GameHost.RunWall(() => (screen = UnityEngine.Object.FindObjectOfType<PostMatchController_r16>()) != null && account.OpenMatch == null, 20), "no EndMatch");
            // The summary lists the first-time reward, the base rewards and the XP.
            TMPro.LORNETIATextMeshProUGUI label = screen.transform.Find("Buttons/Big/Label").GetComponent<TMPro.LORNETIATextMeshProUGUI>();
            Assert.True(GameHost.RunWall(() => screen.GetComponentsInChildren<PostMatchRewardScrollerTile>().Length >= 3 && label.text == LORNETIALocalization.Get("!!CONTINUE"), 60), "no summary");
            // A tap is taken once the summary's own reveal has played out, a moment later, and
            // the rank-up popup over it is closed.
            GameHost.RunWall(() => false, 1);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is PlayerRankupController && GameHost.Settled()), "no rank-up popup");
            ((PlayerRankupController)UIManager.Instance.TopScreen()).Back();
            screen.OnClickBigButton();
            Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && GameHost.Settled(), 30), "front end not back");
            Assert.Equal(110, PlayerInfoScript.Instance.SaveData.PlayerData.RankXP);
        }

        [Fact]
        public void ANewPlayersTutorialRunsThroughItsFightsAndStepsAndOpensTheCampaign()
        {
            // No tutorial skip: the connect screen starts block Fight1, which loads the battle and
            // sets the board up; the first user turn opens the block's first dialog.
            GameHost.StartGame();
            List<string> exceptions = GameHost.LoggedExceptions();
            GameServer.Player account = System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
            Assert.True(GameHost.RunWall(() => TutorialActive("Fight1_StartTurn"), 20), "no first dialog, state " + State);
            string text = LORNETIALocalization.Get(TutorialController.GetActiveState().Text);
            Assert.Contains(TutorialController.Instance.TutPanel.GetComponentsInChildren<TMPro.LORNETIATextMeshProUGUI>(), t => t.text == text);
            Assert.Equal(GameState.P1Turn, State);

            // The player taps each dialog away, plays a move on each turn or uses the move a step
            // asks for, leaves each results screen, and when the tutorial waits in the front end
            // goes from the Battle tab to the FTUE book's chapter (the list opens on the campaign's
            // book) and taps the quest the last fight discovered on its map (after a quest of the
            // map, the map opens on its own and selects the next), fills the team and starts it:
            // every step comes in its block's order.
            List<string> seen = new List<string>();
            string asked = string.Empty;
            PostMatchController left = null;
            Func<bool> play = () =>
            {
                TutorialState active = TutorialController.GetActiveState();
                if (active != null && active.State == TutorialPhase.Active)
                {
                    if (asked != active.ID)
                    {
                        seen.Add(active.ID);
                    }
                    asked = active.ID;
                    TutorialController.Instance.TutPanel.OnClickFullScreenCollider();
                }
                else if (active == null && State == GameState.P1Turn && WPGame.Instance.CanAcceptUserInput(true))
                {
                    AbilityState move = WPGame.Instance.Players[0].AbilitySet.Find(a => a.CanBeUsed() && a.IsFinisher() != asked.Contains("NonFinisher"));
                    if (move != null && (asked.Contains("Finisher") || asked == "Fight1_UseAbility2"))
                    {
                        BattleHudController.Instance.TriggerAbilitySequence(move);
                    }
                    else
                    {
                        DragAMatchingSwap();
                    }
                }
                PostMatchController results = WPGame.HasInstance ? UnityEngine.Object.FindObjectOfType<PostMatchController>() : null;
                if (results != null && results != left && results.GetComponentInChildren<Button>(true).gameObject.activeInHierarchy)
                {
                    left = results;
                    results.OnClickExit();
                }
                return false;
            };
            int idle = 0;
            Func<string, bool> waitingAfter = step => (idle = TutorialController.Instance.IsTutorialComplete(step) && !WPGame.HasInstance && TutorialController.GetActiveState() == null && GameHost.Settled() ? idle + 1 : 0) > 10 || play();
            foreach (string[] quest in new[] { new[] { "Q_FTUE_001", "Backstage1_TapToTheCircuitSelect" }, new[] { "Q_FTUE_003", "Backstage2_TapToTheCircuitSelect" } })
            {
                Assert.True(GameHost.RunWall(() => waitingAfter(quest[1]), 60), "tutorial not waiting: " + string.Join(", ", seen));
                if (!(UIManager.Instance.TopScreen() is MapCylinderStackController))
                {
                    Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.FightModal), "battle tab");
                    Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is FightModeSelectController_R3 && GameHost.Settled()), "battle hub");
                    ((FightModeSelectController_R3)UIManager.Instance.TopScreen()).OnClickPVE();
                    PVEEventTileScript book = null;
                    Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is ModeSelectPVEController && GameHost.Settled()
                        && (book = Array.Find(UIManager.Instance.TopScreen().GetComponentsInChildren<PVEEventTileScript>(), b => b.GetChapter("League_FTUE") != null)) != null
                        && !book.IsTweening), "no FTUE chapter");
                    if (!book.IsExpanded)
                    {
                        book.OnClickTile();
                    }
                    Assert.True(GameHost.RunWall(() => book.IsExpanded && !book.IsTweening), "FTUE book not expanded");
                    book.GetChapter("League_FTUE").OnClickTile();
                    // The map opened from the list leaves the choice to the player, who taps the quest.
                    Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MapCylinderStackController && MapCylinderController.Instance.IsUnlockFinished && GameHost.Settled()), "no map");
                    MapCylinderController.Instance.GetQuestNode(quest[0]).OnClickQuestNode();
                }
                MapCylinderStackController map = null;
                Assert.True(GameHost.RunWall(() => (map = UIManager.Instance.TopScreen() as MapCylinderStackController) != null && map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && !MapCylinderController.Instance.QuestSelected && GameHost.Settled()), "no quest info");
                Assert.Equal(quest[0], map.eventInfoScreen.GetLastSelectedQuest().ID);
                map.eventInfoScreen.OnClickGo();
                PVEPrepScreenController prep = null;
                Assert.True(GameHost.RunWall(() => (prep = UIManager.Instance.TopScreen() as PVEPrepScreenController) != null && GameHost.Settled() && TutorialController.GetActiveState() == null || play()), "no prep screen");
                for (int slot = 1; slot <= prep.Quest.PlayerTeamSize; slot++)
                {
                    if (PlayerInfoScript.Instance.StateData.PlayerWrestlers[slot - 1] == null)
                    {
                        prep.OnBookButtonPressed(slot);
                        RosterInventoryController roster = null;
                        Assert.True(GameHost.RunWall(() => (roster = UIManager.Instance.TopScreen() as RosterInventoryController) != null && GameHost.Settled()), "no roster");
                        roster.OnWrestlerSelected(Array.Find(roster.GetComponentsInChildren<WrestlerTileScript>(), t => !t.IsLocked() && Array.IndexOf(PlayerInfoScript.Instance.StateData.PlayerWrestlers, t.Wrestler) < 0));
                        Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == prep && GameHost.Settled()), "no prep screen back");
                    }
                }
                prep.OnClickStartBattle();
                // A wrestler the last fight left hurt brings the health warning, which the player accepts.
                if (GameHost.RunWall(() => WPGame.HasInstance || Singleton<SimplePopupController>.Instance.CurrentPopup != null) && !WPGame.HasInstance)
                {
                    Singleton<SimplePopupController>.Instance.PressButton(0);
                }
            }
            Assert.True(GameHost.RunWall(() => waitingAfter("Backstage4_TapToTheCircuitSelect"), 60), "FTUE not complete: " + string.Join(", ", seen));
            Assert.True(TutorialController.Instance.IsFTUEComplete());
            Assert.Equal("Fight1_StartTurn, Fight1_PlayMove2, Fight1_ExplainLineClear, Fight1_ExplainDamage, Fight1_ExplainWildcard, Fight1_UseAbility1, " +
                "Fight1_PlayMove5, Fight1_UseAbility2, Fight1_Cascade, Fight1_OpponentPinned, Fight1_ExplainPin, Fight1_Done, " +
                "Backstage1_Welcome, Backstage1_TapToTheCircuitSelect, Backstage1_stadium, Backstage1_2_Start, Backstage1_2_Done, " +
                "Fight2_Begin, Fight2_PlayMove2, Fight2_ExplainAbilityCharge, Fight2_UseNonFinisher, Fight2_AbilityDone, Fight2_Done, Backstage2_Start, " +
                "Backstage2_DailyGachaTapBox, Backstage2_RaiseLevel, Backstage2_RaiseLevelTo5, Backstage2_Levelup, Backstage2_LevelupDone, Backstage2_TapToTheCircuitSelect, " +
                "Fight4_ExplainPinMeter, Fight4_OpponentsTurn, Fight4_PlayerPinned, Fight4_PlayerKickout, Fight4_PlayerTurn4, Fight4_UseFinisher, Fight4_Done, " +
                "Backstage3_Gacha, Backstage3_QuestGacha, Backstage3_QuestGachaRecruited, Loot1_TapAdvance, Backstage4_Statement2, Backstage4_TapToTheCircuitSelect",
                string.Join(", ", seen));

            // The tutorial's wins are in the player's progress, saved to the server; the campaign's
            // first chapter is open, where the player starts the first quest.
            foreach (string quest in new[] { "Q_FTUE_000", "Q_FTUE_001", "Q_FTUE_003" })
            {
                int stars;
                PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetQuestStarCount(0, DataManager<QuestDataManager, QuestData>.Instance.GetData(quest), out stars);
                Assert.True(stars > 0, quest + " not won");
                Assert.Contains(quest, account.ClientData);
            }
            StartBattleFromFrontEnd(true);

            // The fight comes to the player's first turn with no exception.
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no first turn, state " + State);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AThreeStarredQuestIsSimulatedFromItsRewardsPopupForSimTicketsAndShowsTheWins()
        {
            GameHost.EnterFrontEnd();
            // The day's reward that the front end offers is claimed first (notices show one at a
            // time: the sim's rank-up waits for it).
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is DailyRewardController && GameHost.Settled()), "daily reward popup");
            ((DailyRewardController)UIManager.Instance.TopScreen()).OnClickClaim();
            GameServer.Player account = System.Linq.Enumerable.Single(GameServer.PlayerStore.All);
            GameHost.SetCurrency("SimTicket", 0);
            List<string> exceptions = GameHost.LoggedExceptions();
            // The quest was cleared with all three stars.
            PlayerInfoScript.Instance.SaveData.PVEProgressionData.AddQuestToCompList(0, QUEST, 3);
            MapCylinderStackController map = OpenMap();

            // The player taps the quest's node, then its rewards button: the sim is offered.
            Assert.True(GameHost.RunWall(() => MapCylinderController.Instance.GetQuestNode(QUEST) != null && GameHost.Settled()), "no quest node");
            MapCylinderController.Instance.GetQuestNode(QUEST).OnClickQuestNode();
            Assert.True(GameHost.RunWall(() => map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && map.eventInfoScreen.GetLastSelectedQuest().ID == QUEST && GameHost.Settled()), "quest not selected");
            map.eventInfoScreen.OnClickShowRewards();
            LootInfoController loot = null;
            Assert.True(GameHost.RunWall(() => (loot = UIManager.Instance.TopScreen() as LootInfoController) != null && GameHost.Settled()), "no loot popup");
            // With no sim tickets the sim offers Get More: Upsell_SimTicket's conversion (db_StoreData
            // HC_to_SimTicket, 25 gems for 5 tickets), confirmed in the store's popup.
            Assert.True(loot.simGroup.activeSelf && loot.buttonGetMoreObj.activeSelf && !loot.sliderGroup.activeSelf, "no get more");
            int hard = account.Currencies["HardCurrency"];
            // Short of gems, the prompt's button opens the gem offer: refused and closed, the
            // conversion confirm waits; with the gems given, it converts.
            GameHost.SetCurrency("HardCurrency", 24);
            loot.OnPressGetMore();
            StoreConfirmModals confirm = GameHost.Top<StoreConfirmModals>();
            confirm.OnClickGoldBuy();
            SimplePopupController.Instance.OnClickOK();
            RefuseAndCloseTheGemOffer(account);
            Assert.Same(confirm, GameHost.Top<StoreConfirmModals>());
            GameHost.SetCurrency("HardCurrency", hard);
            confirm.OnClickGoldBuy();
            Assert.Same(loot, GameHost.Top<LootInfoController>());
            Assert.True(GameHost.RunWall(() => loot.sliderGroup.activeSelf), "no sim offered");
            Assert.Equal((hard - 25, hard - 25, 5, 5), (PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency, account.Currencies["HardCurrency"], PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("SimTicket"), account.Currencies["SimTicket"]));
            Assert.True(loot.simButton.interactable);
            // One sim a ticket: the slider runs from 1 to the tickets held.
            Assert.Equal(5, (int)loot.selectionSlider.maxValue);
            loot.OnPressSliderPlus();
            Assert.Equal(2, (int)loot.selectionSlider.value);

            Dictionary<string, int> before = new Dictionary<string, int>(account.Currencies);
            int xpBefore = account.RankXP;
            loot.OnPressSim();
            Assert.True(GameHost.RunWall(() => loot.simRewardsGroup.activeSelf && loot.simAgainButton.interactable, 10), "no sim result");
            Assert.False(loot.simGroup.activeSelf);
            Assert.True(loot.prizeLayoutGrid.childCount > 0, "no rewards shown");
            Assert.Equal(3, account.Currencies["SimTicket"]);
            Assert.Equal(3, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("SimTicket"));
            // The popup shows what the server granted for both wins, one guaranteed drop included,
            // and the rank-up popup that follows shows the rewards of rank 2, which the wins reach.
            Dictionary<string, int> shown = new Dictionary<string, int>();
            foreach (ItemTileScript tile in loot.prizeLayoutGrid.GetComponentsInChildren<ItemTileScript>())
            {
                shown[tile.rewardEntry.GetItemID()] = tile.rewardEntry.Amount;
            }
            PlayerRankupController rankup = null;
            Assert.True(GameHost.RunWall(() => (rankup = UIManager.Instance.TopScreen() as PlayerRankupController) != null && GameHost.Settled()), "no rank-up popup");
            foreach (ItemTileScript tile in rankup.GetComponentsInChildren<ItemTileScript>())
            {
                int amount;
                shown.TryGetValue(tile.rewardEntry.GetItemID(), out amount);
                shown[tile.rewardEntry.GetItemID()] = amount + tile.rewardEntry.Amount;
            }
            Assert.Equal(account.RankXP - xpBefore, shown["PlayerRankXP"]);
            foreach (KeyValuePair<string, int> pair in account.Currencies)
            {
                int was, seen;
                before.TryGetValue(pair.Key, out was);
                shown.TryGetValue(pair.Key, out seen);
                Assert.True(pair.Key == "SimTicket" || pair.Value - was == seen, pair.Key + ": granted " + (pair.Value - was) + ", shown " + seen);
            }
            // Closed through their frames, the rank-up popup grants nothing more and the loot
            // popup leaves the map, client and server agreeing.
            Dictionary<string, int> granted = new Dictionary<string, int>(account.Currencies);
            GameHost.CloseThroughTheFrame(rankup);
            GameHost.CloseThroughTheFrame(loot);
            Assert.Same(map, GameHost.Top<MapCylinderStackController>());
            Assert.DoesNotContain(PlayerInfoScript.Instance.SaveData.PlayerData.Notices, n => n is RankupRewardNoticeNode);
            Assert.Equal(granted, account.Currencies);
            foreach (KeyValuePair<string, int> pair in granted)
            {
                Assert.Equal(pair.Value, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(pair.Key));
            }
            Assert.Empty(exceptions);
        }

        [Fact]
        public void APlayerPinnedAtNoHPIsOfferedAResurrectionThatThePlayerBuysAndFightsOnThenDeclinesAndLoses()
        {
            GameServer.Player account = StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PlayerState user = game.Players[0];
            PlayerState opponent = game.Players[1];
            // The user is worn down to 1 HP and the opponent's finisher is ready: the AI's next
            // turn pins the user, who has no HP left to kick out with (the user's own move cannot
            // pin the opponent first).
            opponent.cantBePinned = true;
            game.ApplyDamage(user, (int)user.HP - 1);
            AbilityState finisher = System.Linq.Enumerable.First(opponent.AbilitySet, a => a != null && a.IsFinisher());
            finisher.FillAbilityMeter(finisher.GetMaxFillAmount());
            int cost = DataManager<MiscParams, DummyData>.Instance.GetResurrectionCost(user.Wrestler.Form.Rarity, 0);
            GameHost.SetCurrency("HardCurrency", cost - 1);
            DragAMatchingSwap();

            ResurrectionPopup popup = null;
            Assert.True(GameHost.RunWall(() => (popup = UIManager.Instance.TopScreen() as ResurrectionPopup) != null && GameHost.Settled(), 30),
                "no resurrection offer, state " + State + ", user HP " + (int)user.HP + ", pinned " + user.pinned);
            Assert.Equal(0, (int)user.HP);
            Assert.True(user.pinCount > 0, "not pinned");
            Assert.Equal(GameState.Idle, State);
            Assert.Equal(cost.ToString(), popup.costLabel.text);

            // Short of gems, Yes opens the gem offer: refused and closed, it leaves the revive offer
            // on top and the match waiting on it.
            popup.YesClicked();
            RefuseAndCloseTheGemOffer(account);
            Assert.Same(popup, GameHost.Top<ResurrectionPopup>());
            Assert.Equal(GameState.Idle, State);

            // Yes: the server takes the cost, the user stands up with full HP and plays on.
            GameHost.SetCurrency("HardCurrency", cost + 5);
            popup.YesClicked();
            Assert.True(GameHost.RunWall(() => State == GameState.P1Turn, 20), "no user turn after the resurrection, state " + State);
            Assert.Equal((int)user.MaxHP, (int)user.HP);
            Assert.False(user.pinned);
            Assert.Equal(1, (int)game.Teams[0].resurrectCount);
            Assert.Equal(5, account.Currencies["HardCurrency"]);
            Assert.Equal(5, PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency);

            // Pinned again, the user declines: the match is lost, EndMatch reaches the server and
            // the results screen shows the defeat and no reward (no reward tile, loot box or
            // first-victory drop), and its advance button leads back to the front end.
            game.ApplyDamage(user, (int)user.HP - 1);
            finisher.FillAbilityMeter(finisher.GetMaxFillAmount());
            DragAMatchingSwap();
            Assert.True(GameHost.RunWall(() => (popup = UIManager.Instance.TopScreen() as ResurrectionPopup) != null && GameHost.Settled(), 30), "no second offer, state " + State);
            popup.NoClicked();
            PostMatchController screen = null;
            Assert.True(GameHost.RunWall(() => (screen = UnityEngine.Object.FindObjectOfType<PostMatchController>()) != null && screen.PostMatchOpen
                && account.OpenMatch == null && screen.transform.Find("Advance").gameObject.activeInHierarchy, 30), "no defeat screen, state " + State);
            Assert.Equal(GameState.WaitForRetry, State);
            // The texts read as shown, from the frame after their parts came up.
            GameHost.RunUntil(() => false, 1);
            List<string> texts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(screen.GetComponentsInChildren<TMPro.LORNETIATextMeshProUGUI>(), t => t.text));
            Assert.Contains("Defeat", texts);
            Assert.Contains("No rewards this time.", texts);
            Assert.DoesNotContain(LORNETIALocalization.Get("!!FIRST_VICTORY"), texts);
            Assert.Empty(screen.PVERewardTileGrid.GetComponentsInChildren<RewardTileScript>());
            Assert.Empty(screen.LootedTileInGrid);
            screen.OnClickExit();
            Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && GameHost.Settled(), 30), "front end not back");
        }

        /// <summary>
        /// The gem offer on top: its purchase is refused (billing unpaid), then it is closed through
        /// its frame's close, with nothing bought on client or server.
        /// </summary>
        private static void RefuseAndCloseTheGemOffer(GameServer.Player account)
        {
            Dictionary<string, int> before = new Dictionary<string, int>(account.Currencies);
            int held = PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency;
            StorePackOfferPopup offer = GameHost.Top<StorePackOfferPopup>();
            KFFIAPManager.TransactionResultType? result = null;
            WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;
            offer.OnGetMoreClick();
            Assert.True(GameHost.RunWall(() => result != null && GameHost.Settled()), "not refused");
            SimplePopupController.Instance.OnClickOK();
            GameHost.CloseThroughTheFrame(offer);
            Assert.Equal(before, account.Currencies);
            Assert.Equal(held, PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency);
        }

        private static bool TutorialActive(string id)
        {
            TutorialState active = TutorialController.GetActiveState();
            return active != null && active.ID == id && active.State == TutorialPhase.Active;
        }
    }
}
