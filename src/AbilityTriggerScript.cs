/*
 * Applies the effects of scripted abilities to the gem puzzle board and the battle state. Each
 * public static method takes one values dictionary, keyed by names such as val1, TriggerMinVal2 or
 * TriggerType, and casts each entry to the type it needs. Direct effects act at once through the
 * board, game and HUD singletons. Choose effects show help to a human or set up the AI, enter the
 * Play puzzle state and give a per-cell callback to SelectGridCell, which loops through
 * GridCellSelected until a confirm callback applies the change. Settings that those later
 * callbacks need are kept in the static fields, so one choose effect must be confirmed before
 * another starts.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class does not derive from MonoBehaviour, so every coroutine it needs runs on the WPGame or
/// BattleHudAbilityEffectsController singleton.
/// </summary>
public class AbilityTriggerScript
{
    /// <summary>
    /// Count of gems or cells that a choose effect works with. The entry method sets it and later
    /// callbacks read it; for example, GenericSubmission_Start passes it to StartSubmission.
    /// Methods that declare a local gemCount shadow this field and leave it untouched.
    /// </summary>
    private static int gemCount;
    /// <summary>
    /// Modifier that the modify callbacks apply, or the modifier that the StealGems selection
    /// tests. The callbacks read it only after the player or AI confirms, so nothing may overwrite
    /// it in between.
    /// </summary>
    private static GemModifier gemModifier;
    /// <summary>
    /// First modifier parameter. It is kept as object because the dictionary entry arrives untyped
    /// and goes unchanged to SetGemModifier or StartSubmission.
    /// </summary>
    private static object gemModifierParam1;
    /// <summary>
    /// Second modifier parameter. It is handled the same way as the first and read by the same
    /// callbacks.
    /// </summary>
    private static object gemModifierParam2;
    /// <summary>
    /// Ability state that travels with the modifier. It comes from an as cast, so it is null when
    /// the AbilityState entry is missing or has another type.
    /// </summary>
    private static AbilityState gemModifierAbilityState;
    /// <summary>
    /// Colour shared by several callbacks. The colour-based choose effects use it to filter which
    /// blocks can be picked. The swap-colour and area effects use it as the target colour.
    /// GenericSubmission uses it as the recolour, applied only when it is not None.
    /// </summary>
    private static GemType gemType;
    /// <summary>
    /// Replacement colour for ChooseGemsByColorAndSwapColor. In that effect gemType only filters
    /// which blocks can be picked.
    /// </summary>
    private static GemType gemType2;
    /// <summary>
    /// Area width in cells for area effects. After any boost it sets both the random area chosen by
    /// the coroutines and the size passed to AddSelectedArea.
    /// </summary>
    private static int areaXSize;
    /// <summary>
    /// Area height in cells; it is used the same way as areaXSize.
    /// </summary>
    private static int areaYSize;
    /// <summary>
    /// Submission damage after ApplySubmissionDamage, held until GenericSubmission_Start passes it
    /// to StartSubmission.
    /// </summary>
    private static int submissionDamage;
    /// <summary>
    /// Colour that a submission may replace. None accepts any block; any other colour makes the
    /// selection callback refuse blocks of other colours.
    /// </summary>
    private static GemType replacedGemType;
    /// <summary>
    /// Choose or Random for GenericSubmission. Any value other than Choose takes the random branch
    /// through the default label.
    /// </summary>
    private static GemSelectionType selectionType;
    /// <summary>
    /// Countdown given to placed Submission gems. It is val5 when TriggerMinVal5 holds an int,
    /// otherwise 0, and ApplySubmissionTurn then adjusts it.
    /// </summary>
    private static int submissionGemCountdown;

    /// <summary>
    /// Asks WPGame to force a tag. The board and the puzzle state do not change here.
    /// </summary>
    public static void ForceTag(Dictionary<string, object> values)
    {
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        Singleton<WPGame>.Instance.SetForceTag();
    }

    /// <summary>
    /// Swaps val1 random gems using the colour in TriggerMinVal2. Only an Ability trigger passes
    /// the count through ApplyModGemCount, so traps and countdowns use val1 unchanged. GemType.None
    /// goes in the last position, where SwapRandomGemsByColor passes its source colour.
    /// </summary>
    public static void SwapRandomGems(Dictionary<string, object> values)
    {
        // Each cast unboxes the entry as stored. A missing key throws KeyNotFoundException and an
        // entry of another type throws InvalidCastException, so the trigger data must supply val1,
        // TriggerMinVal2, TriggerType and Secondly.
        int gemCount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        // The count changes only for an Ability trigger. Any other trigger type keeps val1 exactly
        // as read.
        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, GemModifier.None);
        }

        PZGameBoard.Instance.SwapRandomGems(gemCount, gemType, triggerType, GemType.None);
    }

    /// <summary>
    /// Works like SwapRandomGems, except that TriggerMinVal2 is the colour to swap from and
    /// TriggerMaxVal2 the colour to swap to. The boost is looked up with the target colour.
    /// </summary>
    public static void SwapRandomGemsByColor(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemType gemTypeToSwap = (GemType)values["TriggerMinVal2"];
        GemType gemType = (GemType)values["TriggerMaxVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, GemModifier.None);
        }

        PZGameBoard.Instance.SwapRandomGems(gemCount, gemType, triggerType, gemTypeToSwap);
    }

    /// <summary>
    /// Destroys val1 random gems for the owner's integer index. An Ability trigger boosts the count
    /// using the colour of the ability item's form, so the AbilityState entry must be present then,
    /// or the dereference throws.
    /// </summary>
    public static void DestroyRandomGems(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyDestroyRandomGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        PZGameBoard.Instance.DestroyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, triggerType, GemType.None);
    }


    /// <summary>
    /// Works like DestroyRandomGems, but the colour in TriggerMinVal2 is passed to the board. That
    /// colour, not the ability's colour, is also used to look up the boost.
    /// </summary>
    public static void DestroyNumColorGems(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyDestroyGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, GemModifier.None);
        }

        PZGameBoard.Instance.DestroyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, triggerType, gemType);
    }

    /// <summary>
    /// Passes both colours and the trigger type to the board. There is no count and no boost.
    /// </summary>
    public static void SwapGemColor(Dictionary<string, object> values)
    {
        GemType originalType = (GemType)values["TriggerMinVal1"];
        GemType replacementType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        PZGameBoard.Instance.SwapGemColor(originalType, replacementType, triggerType);
    }

    /// <summary>
    /// Deals val1 unboosted damage to currentAbilityTarget. It then moves the puzzle to
    /// DestroyExistingMatches unless a trap or countdown fired the effect.
    /// </summary>
    public static void DealDamage(Dictionary<string, object> values)
    {
        int damageVal = (int)values["val1"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, damageVal, false, false);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Same as DealDamage, but aimed at currentAbilityOwner.
    /// </summary>
    public static void DamageSelf(Dictionary<string, object> values)
    {
        int damageVal = (int)values["val1"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, damageVal, false, false);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Lets the owner pick rows to destroy. The row count comes from val1 only when both trigger
    /// bounds are ints, otherwise it is 1, and an Ability trigger boosts it with
    /// ApplyDestroyGemLineCount. A human gets the help panel with the confirm callback and the AI
    /// gets SetupForAI. Either way the puzzle enters Play and SelectGridCell waits for picks.
    /// </summary>
    public static void ChooseRowAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        // Example: TriggerMinVal1 = 1, TriggerMaxVal1 = 3 and val1 = 2 give 2 rows. If either
        // bound is stored as another type, the count falls back to 1 and val1 is not read.
        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            // An Ability trigger dereferences abilityState here, so the AbilityState entry is
            // required then.
            minVal1 = Singleton<BoostController>.Instance.ApplyDestroyGemLineCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, minVal1, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            // The trailing flags are false, true for row picks; the column variants pass true,
            // false.
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseRowAndDestroy_ConfirmedCallback, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        // Play is set before selection begins. Every choose effect in this class uses the same
        // order.
        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseRowAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Stores the count in the static gemCount for the later callbacks. If the boosted count is 0
    /// or less, selection is skipped and blocks are only dropped. The update callback is passed as
    /// well, so an empty board is reshuffled during the pick.
    /// </summary>
    public static void ChooseGemsAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyDestroyGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        // A count of zero or below must not open selection, because nothing could be picked.
        // WaitAndDropBlocks runs instead.
        if (gemCount > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsAndDestroy_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsAndDestroy_SelectGridCellCallback, ChooseGemsAndDestroy_UpdateCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Modifies val1 random gems with the modifier from TriggerMinVal2 and its two untyped
    /// parameters. The locals here shadow the static fields, so nothing is kept for later
    /// callbacks.
    /// </summary>
    public static void ModifyRandomGems(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, GemType.None, gemModifier);
        }

        PZGameBoard.Instance.ModifyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, gemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Adds the colour filter from TriggerMinVal2 and moves the modifier to TriggerMaxVal2. The
    /// boost is looked up with both the colour and the modifier.
    /// </summary>
    public static void ModifyRandomGemsByColor(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        GemModifier gemModifier = (GemModifier)values["TriggerMaxVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, gemModifier);
        }

        PZGameBoard.Instance.ModifyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, gemModifier, gemModifierParam1, gemModifierParam2, abilityState, false, gemType);
    }

    /// <summary>
    /// Turns gems that already carry the TriggerMinVal2 modifier into the TriggerMaxVal2 modifier.
    /// The boost and the applied modifier are both the replacement, and the existing modifier goes
    /// in later as the filter.
    /// </summary>
    public static void ModifyRandomGemsByModifier(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        GemModifier replacementGemModifier = (GemModifier)values["TriggerMaxVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, GemType.None, replacementGemModifier);
        }

        PZGameBoard.Instance.ModifyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, replacementGemModifier, gemModifierParam1, gemModifierParam2, abilityState, gemModifier, false, true);
    }


    /// <summary>
    /// Stores the count, the modifier, both parameters and the ability state in static fields.
    /// ChooseGemsAndModify_ConfirmedCoroutine reads them after the pick, not this method. If the
    /// boosted count is 0 or less, selection is skipped.
    /// </summary>
    public static void ChooseGemsAndModify(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        gemModifier = (GemModifier)values["TriggerMinVal2"];
        gemModifierParam1 = values["TriggerMinVal3"];
        gemModifierParam2 = values["TriggerMaxVal3"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, GemType.None, gemModifier);
        }

        if (gemCount > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsAndModify_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsAndModify_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Stores the target colour in gemType. The selection callback refuses blocks already of that
    /// colour, and the confirmed coroutine recolours the rest.
    /// </summary>
    public static void ChooseGemsAndSwapColor(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, GemModifier.None);
        }

        if (gemCount > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsAndSwapColor_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsAndSwapColor_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Returns true when any block is not already Submission and matches the colour in TriggerMaxVal3.
    /// With None as the colour, any such block counts. It returns false with no board, no blocks, or an
    /// empty grid.
    /// </summary>
    public static bool CanUseGenericSubmission(Dictionary<string, object> values)
    {
        if (PZGameBoard.Instance == null)
        {
            return false;
        }

        if (PZGameBoard.Instance.Blocks != null)
        {
            GemType gemTypeMatch = (GemType)values["TriggerMaxVal3"];

            // The scan stops at the first qualifying block, so it makes at most one pass over
            // Blocks. Null entries are skipped.
            foreach (PZGameBlock block in PZGameBoard.Instance.Blocks)
            {
                if (block != null && block.GetGemModifier() != GemModifier.Submission &&
                    (gemTypeMatch == GemType.None ||
                    gemTypeMatch == block.gemType))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sets up a submission. It reads the damage, count, colours, selection type and countdown,
    /// applies both submission boosts, and picks the replacement modifier and parameters. It then
    /// places Submission gems either by player or AI choice or at random. With the Choose path,
    /// GenericSubmission_Start runs from the confirmed coroutine; the random path hands it to
    /// ModifyRandomGems. A count of 0 or less only drops blocks.
    /// </summary>
    public static void GenericSubmission(Dictionary<string, object> values)
    {
        submissionDamage = (int)values["val1"];
        gemCount = (int)values["val2"];
        gemType = (GemType)values["TriggerMinVal3"];
        replacedGemType = (GemType)values["TriggerMaxVal3"];
        selectionType = (GemSelectionType)values["TriggerMinVal4"];
        // val5 is read only when TriggerMinVal5 holds an int. Otherwise the countdown starts at 0
        // before ApplySubmissionTurn.
        submissionGemCountdown = values["TriggerMinVal5"].GetType() == typeof(int) ? (int)values["val5"] : 0;

        // Unlike most effects in this class, both submission boosts apply whatever the trigger
        // type.
        submissionDamage = Singleton<BoostController>.Instance.ApplySubmissionDamage(Singleton<WPGame>.Instance.currentAbilityOwner.Type, submissionDamage);
        submissionGemCountdown = Singleton<BoostController>.Instance.ApplySubmissionTurn(Singleton<WPGame>.Instance.currentAbilityOwner.Type, submissionGemCountdown);

        // Custom parameters are used when TriggerMaxVal4 holds a GemModifier, or holds
        // GemType.None. Any other entry falls back to the MiscParams defaults for the modifier and
        // both of its parameters.
        bool useCustomGemModifierParams = values["TriggerMaxVal4"].GetType() == typeof(GemModifier) ||
            values["TriggerMaxVal4"].GetType() == typeof(GemType) && (GemType)values["TriggerMaxVal4"] == GemType.None;

        gemModifier = useCustomGemModifierParams ? (GemModifier)values["TriggerMaxVal4"] : MiscParams.GenericSubmissionDefaultReplacementGemModifier;
        gemModifierParam1 = useCustomGemModifierParams ? values["TriggerMinVal6"] : MiscParams.GenericSubmissionDefaultReplacementGemModifierParam1;
        gemModifierParam2 = useCustomGemModifierParams ? values["TriggerMaxVal6"] : MiscParams.GenericSubmissionDefaultReplacementGemModifierParam2;
        // Stored for GenericSubmission_ConfirmedCoroutine, which passes it to SetGemModifier with
        // the Submission modifier.
        gemModifierAbilityState = values["AbilityState"] as AbilityState;

        if (gemCount > 0)
        {
            switch (selectionType)
            {
                // The name and instructions are read only in this branch, so the random path does
                // not need those entries.
                case GemSelectionType.Choose:  // Select which gem to replace
                    string abilityName = (string)values["AbilityName"];
                    string instructions = (string)values["Instructions"];

                    if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
                    {
                        Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, GenericSubmission_ConfirmedCallback);
                    }
                    else
                    {
                        Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
                    }

                    PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
                    SelectGridCell(gemCount, GenericSubmission_SelectGridCellCallback);
                    break;

                case GemSelectionType.Random:  // Replace gem randomly
                default:
                    // Places Submission gems at random. It passes the countdown, both colours and
                    // GenericSubmission_Start to the board; GenericSubmission_Start is given as
                    // the last argument and not called here.
                    PZGameBoard.Instance.ModifyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue,
                        gemCount, GemModifier.Submission, submissionGemCountdown, null, gemModifierAbilityState, false, replacedGemType, gemType, false,
                        GenericSubmission_Start);
                    break;
            }
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Starts the submission on the target using the static fields set by GenericSubmission, so
    /// they must still hold that call's values. It first marks the outcome as a finisher, then
    /// drops blocks, and hides the help when the owner is human.
    /// </summary>
    private static void GenericSubmission_Start()
    {
        Singleton<WPGame>.Instance.outcomeTrigger = WPGame.OutcomeTrigger.finisher;
        Singleton<WPGame>.Instance.StartSubmission(Singleton<WPGame>.Instance.currentAbilityTarget, submissionDamage, gemCount, gemType, replacedGemType, selectionType, gemModifier, gemModifierParam1, gemModifierParam2);

        PZGame.Instance.WaitAndDropBlocks();

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Row version of ChooseGemsAndModify. The row count is val1 when both bounds are ints,
    /// otherwise 1, and an Ability trigger boosts it with ApplyModGemLineCount using the ability's
    /// colour and the modifier. The modifier and its parameters go to static fields for
    /// ChooseRowAndModify_ConfirmedCoroutine.
    /// </summary>
    public static void ChooseRowAndModify(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        gemModifier = (GemModifier)values["TriggerMinVal2"];
        gemModifierParam1 = values["TriggerMinVal3"];
        gemModifierParam2 = values["TriggerMaxVal3"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            // gemModifierAbilityState is dereferenced here, so an Ability trigger needs an
            // AbilityState entry.
            minVal1 = Singleton<BoostController>.Instance.ApplyModGemLineCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, minVal1, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseRowAndModify_ConfirmedCallback, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseRowAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Column counterpart of ChooseRowAndModify. It differs only in the help flags, true, false,
    /// and in its select callback, which passes col rather than row to GridCellSelected.
    /// </summary>
    public static void ChooseColumnAndModify(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        gemModifier = (GemModifier)values["TriggerMinVal2"];
        gemModifierParam1 = values["TriggerMinVal3"];
        gemModifierParam2 = values["TriggerMaxVal3"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            minVal1 = Singleton<BoostController>.Instance.ApplyModGemLineCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, minVal1, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseColumnAndModify_ConfirmedCallback, true, false);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseColumnAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Applies the modifier to every gem of the TriggerMinVal1 colour in one board call. There is
    /// no count, no boost and no selection.
    /// </summary>
    public static void ModifyAllGemsOfColor(Dictionary<string, object> values)
    {
        GemType type1 = (GemType)values["TriggerMinVal1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        PZGameBoard.Instance.ModifyAllGemsOfColor(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, type1, gemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Replaces one modifier with another on every gem that carries it, through a single board
    /// call, with no boost.
    /// </summary>
    public static void ModifyAllGemsByModifier(Dictionary<string, object> values)
    {
        GemModifier gemModifierToModify = (GemModifier)values["TriggerMinVal1"];
        GemModifier replacedGemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        PZGameBoard.Instance.ModifyAllGemsByModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemModifierToModify, replacedGemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Destroys gems that carry the TriggerMinVal2 modifier, with val1 as the count. The Ability
    /// boost is looked up with GemType.None and the modifier.
    /// </summary>
    public static void DestroyModifiedGems(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyDestroyGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, GemType.None, gemModifier);
        }

        PZGameBoard.Instance.DestroyModifiedGems(gemCount, gemModifier, triggerType);
    }

    /// <summary>
    /// Opens selection only when the boosted count is positive and the board holds at least one
    /// modified gem, so the owner is never asked to pick from none. Otherwise it only drops blocks.
    /// </summary>
    public static void ChooseModifiedGemAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyDestroyGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        // Both tests must pass. A positive count on a board with no modified gems still skips
        // selection.
        if (gemCount > 0 && PZGameBoard.Instance.GetModifiedGemCount() > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseModifiedGemAndDestroy_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseModifiedGemAndDestroy_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Recolours gems that carry the TriggerMinVal2 modifier to the TriggerMaxVal2 colour. A count
    /// applies only when TriggerMinVal1 and TriggerMaxVal1 both hold ints; then val1 is read and
    /// boosted for an Ability trigger.
    /// </summary>
    public static void SwapModifiedGemColor(Dictionary<string, object> values)
    {
        int gemCount = -1; // -1 means all

        if (values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int))
        {
            GemType gemType = (GemType)values["TriggerMaxVal2"];

            gemCount = (int)values["val1"];
            ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
            bool secondly = (bool)values["Secondly"];

            if (triggerType == ScriptTriggerType.Ability)
            {
                gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType, GemModifier.None);
            }
        }

        // The entries are read again here instead of reusing the local colour, so they must be
        // present even when the count branch is skipped.
        PZGameBoard.Instance.SwapModifiedGemColor((GemModifier)values["TriggerMinVal2"], (GemType)values["TriggerMaxVal2"], gemCount);
    }

    /// <summary>
    /// Column twin of ChooseRowAndDestroy. The confirm callback destroys the picked columns at
    /// once.
    /// </summary>
    public static void ChooseColumnAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            minVal1 = Singleton<BoostController>.Instance.ApplyDestroyGemLineCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, minVal1, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseColumnAndDestroy_ConfirmedCallback, true, false);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseColumnAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Damage is the number of gems with the modifier × the target's stat for the colour × the
    /// percentage ÷ 100, truncated by the int cast.
    /// </summary>
    public static void MultipliedDamageBasedOnModifiers(Dictionary<string, object> values)
    {
        GemModifier gemModifierToCheck = (GemModifier)values["TriggerMinVal1"];
        GemType gemTypeToCheck = (GemType)values["TriggerMinVal2"];
        int multiplierPercentage = (int)values["TriggerMaxVal2"];

        int count = PZGameBoard.Instance.GetModifiedGemCount(gemModifierToCheck);
        float defaultDamagePercentage = Singleton<WPGame>.Instance.currentAbilityTarget.GetStatForGemType(gemTypeToCheck);
        // Example: 3 gems, a stat of 17.5 and 50 percent give 3 × 17.5 × 50 × 0.01 = 26.25,
        // applied as 26. With no gems carrying the modifier the damage is 0.
        int totalDamage = (int)(count * defaultDamagePercentage * multiplierPercentage * 0.01f);

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, totalDamage, false, false);

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Destroys the single row at index val1, wrapped in a one-element array for DestroyGemsInRows.
    /// The index is not boosted.
    /// </summary>
    public static void DestroyRowIndex(Dictionary<string, object> values)
    {
        int rowIndex = (int)values["val1"];

        PZGameBoard.Instance.DestroyGemsInRows(new int[] { rowIndex });
    }

    /// <summary>
    /// Destroys the single column at index val1, wrapped in a one-element array for
    /// DestroyGemsInColumns.
    /// </summary>
    public static void DestroyColumnIndex(Dictionary<string, object> values)
    {
        int colIndex = (int)values["val1"];

        PZGameBoard.Instance.DestroyGemsInColumns(new int[] { colIndex });
    }

    /// <summary>
    /// Modifies every gem in row val1 for the owner's index. The row index is not boosted.
    /// </summary>
    public static void ModifyRowIndex(Dictionary<string, object> values)
    {
        int rowIndex = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        PZGameBoard.Instance.ModifyGemsInRow(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, rowIndex, gemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Modifies every gem in column val1 for the owner's index. The column index is not boosted.
    /// </summary>
    public static void ModifyColumnIndex(Dictionary<string, object> values)
    {
        int colIndex = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        PZGameBoard.Instance.ModifyGemsInColumn(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, colIndex, gemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Modifies the bottom val1 rows. The row count is boosted for every trigger type, which needs
    /// the AbilityState entry for its colour.
    /// </summary>
    public static void ModifyBottomRows(Dictionary<string, object> values)
    {
        int rowCount = (int)values["val1"];
        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        bool secondly = (bool)values["Secondly"];

        rowCount = Singleton<BoostController>.Instance.ApplyModGemLineCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, rowCount, secondly, abilityState.Item.Form.CType, gemModifier);

        // The start row is gridHeight − rowCount. With gridHeight 8 and rowCount 2 the start is (8
        // − 1) − (2 − 1) = 6, so rows 6 and 7, the last two indices, are modified.
        PZGameBoard.Instance.ModifyGemsInRows(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, (PZGameBoard.Instance.gridHeight - 1) - (rowCount - 1), rowCount, gemModifier, gemModifierParam1, gemModifierParam2, abilityState);
    }

    /// <summary>
    /// Reacts to the match passed under GemMatch. When that match holds at least val1 gems of the
    /// TriggerMinVal2 colour, exactly one random gem gets the modifier.
    /// </summary>
    public static void AddModifierOnMatch(Dictionary<string, object> values)
    {
        int matchMinimum = (int)values["val1"];  // Does not need to be a full match

        GemType gemType = (GemType)values["TriggerMinVal2"];
        GemModifier gemModifier = (GemModifier)values["TriggerMaxVal2"];
        object gemModifierParam1 = values["TriggerMinVal3"];
        object gemModifierParam2 = values["TriggerMaxVal3"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        GemMatch gemMatch = (GemMatch)values["GemMatch"];
        int gemCount = gemMatch.GetGemCount(gemType);

        // Example: val1 = 3 and a match with 4 such gems modify 1 gem; a match with 2 such gems
        // modifies nothing.
        if (gemCount >= matchMinimum)
        {
            int modifyCount = 1;

            PZGameBoard.Instance.ModifyRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, modifyCount, gemModifier, gemModifierParam1, gemModifierParam2, abilityState, true);
        }
    }

    /// <summary>
    /// Pins OpponentPlayer through the pin meter. If that player is already pinned or in
    /// submission, it only drops blocks and returns. Without a pin meter nothing is pinned, but
    /// blocks still drop, so each path calls WaitAndDropBlocks exactly once.
    /// </summary>
    public static void GenericPin(Dictionary<string, object> values)
    {
        WPGame currentGame = Singleton<WPGame>.Instance;
        PlayerState playerState = currentGame.OpponentPlayer;

        //  Already pinned or in submission
        if (playerState.pinned || playerState.inSubmission)
        {
            PZGame.Instance.WaitAndDropBlocks();
            return;
        }

        if (currentGame.IsUsingPinMeter())
        {
            // Marks the outcome as a finisher before forcing the pin, as GenericSubmission_Start
            // does before it starts a submission.
            Singleton<WPGame>.Instance.outcomeTrigger = WPGame.OutcomeTrigger.finisher;
            PinMeter.Instance.ForcePin(playerState.Type.IntValue);
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Deals val1 to the target and then val2 to the owner, both unboosted, in that order.
    /// </summary>
    public static void DoDamageToBoth(Dictionary<string, object> values)
    {
        int targetDamageVal = (int)values["val1"];
        int ownerDamageVal = (int)values["val2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, targetDamageVal, false, false);
        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, ownerDamageVal, false, false);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Counts the gems carrying the TriggerMinVal2 modifier that belong to the owner's index. It
    /// boosts the damage per gem for ability triggers, then deals base × count to the target.
    /// </summary>
    public static void DoDamageBasedOnGemCountOfMod(Dictionary<string, object> values)
    {
        int baseDamage = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        int gemCount;

        GemModifier gemModifier = (GemModifier)values["TriggerMinVal2"];
        int ownerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue;
        gemCount = PZGameBoard.Instance.GetModifiedGemCount(gemModifier, ownerIndex);

        bool secondly = (bool)values["Secondly"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            baseDamage = Singleton<BoostController>.Instance.ApplyGemDamage(Singleton<WPGame>.Instance.currentAbilityOwner.Type, baseDamage, secondly, GemType.None, gemModifier);
        }

        // Example: a base of 10 boosted to 12 with 4 matching gems deals 48. With no such gems the
        // call still runs, with 0.
        int totalDamage = baseDamage * gemCount;

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, totalDamage, false, false);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Colour version of DoDamageBasedOnGemCountOfMod. It counts every block of the TriggerMinVal2
    /// colour on the board, regardless of owner.
    /// </summary>
    public static void DoDamageBasedOnGemCountOfColor(Dictionary<string, object> values)
    {
        int baseDamage = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        int gemCount;

        {
            GemType resultGemType = (GemType)values["TriggerMinVal2"];
            gemCount = PZGameBoard.Instance.GetBlockCount(resultGemType);
        }

        bool secondly = (bool)values["Secondly"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            // The colour is read from the dictionary again for the boost; the braces above limit
            // resultGemType to the counting step.
            baseDamage = Singleton<BoostController>.Instance.ApplyGemDamage(Singleton<WPGame>.Instance.currentAbilityOwner.Type, baseDamage, secondly, (GemType)values["TriggerMinVal2"], GemModifier.None);
        }

        // Example: a base of 5 with 6 blocks of the colour deals 30.
        int totalDamage = baseDamage * gemCount;

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, totalDamage, false, false);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Randomizes every block on the board, with no stamp effect and no state change.
    /// </summary>
    public static void ReshuffleGemBoard(Dictionary<string, object> values)
    {
        PZGameBoard.Instance.RandomizeBlocks();
    }


    /// <summary>
    /// Shuffles one random rectangle sized TriggerMinVal1 by TriggerMaxVal1. The dictionary
    /// overload of ShuffleRandomAreaCoroutine does the work on WPGame.
    /// </summary>
    public static void ShuffleGemBoardGrid(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.StartCoroutine(ShuffleRandomAreaCoroutine(values));
    }

    private static IEnumerator ShuffleRandomAreaCoroutine(Dictionary<string, object> values)
    {
        int areaWidth = (int)values["TriggerMinVal1"];
        int areaHeight = (int)values["TriggerMaxVal1"];

        // UnityEngine.Random.Range with ints excludes its maximum, so the start column runs from 0
        // to gridWidth − areaWidth. With a width of 8 and an area 3 wide, the start is 0 to 5 and
        // the area ends at column 7 at most.
        int areaStartCol = UnityEngine.Random.Range(0, PZGameBoard.Instance.gridWidth - areaWidth + 1);
        int areaStartRow = UnityEngine.Random.Range(0, PZGameBoard.Instance.gridHeight - areaHeight + 1);

        // Waits for the shuffle, hosted on BattleHudAbilityEffectsController, to finish before
        // dropping blocks.
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(PZGameBoard.Instance.ShuffleCoroutine(null, areaStartCol, areaStartRow, areaWidth, areaHeight, false, false, true));
        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Plays the stamp effect on ability targets and leaves the meter fill to FillAbilityCallback,
    /// which receives the same dictionary as an object.
    /// </summary>
    public static void FillAbility(Dictionary<string, object> values)
    {
        Singleton<BattleHudController>.Instance.StampEffectSequenceForNonBoardTargets(values, FillAbilityCallback, StampTargetEnum.Ability);
    }

    /// <summary>
    /// Adds val1 to each ability of Players[0] whose item form has the TriggerMinVal2 colour. Null
    /// slots are skipped.
    /// </summary>
    public static void FillAbilityCallback(object _params)
    {
        Dictionary<string, object> values = (Dictionary<string, object>)_params;
        int amount = (int)values["val1"];
        GemType color = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        PlayerState player = Singleton<WPGame>.Instance.Players[0];
        int abilityCount = player.AbilitySet.Count;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState abilityState = player.AbilitySet[i];
            if (abilityState != null)
            {
                if (abilityState.Item.Form.CType == color)
                {
                    Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, color);
                }
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Plays the ability stamp and leaves the drain to DepleteAbilityCallback.
    /// </summary>
    public static void DepleteAbility(Dictionary<string, object> values)
    {
        Singleton<BattleHudController>.Instance.StampEffectSequenceForNonBoardTargets(values, DepleteAbilityCallback, StampTargetEnum.Ability);
    }

    /// <summary>
    /// Drains val1 from each matching ability of Players[1] by passing the negated amount to
    /// FillAbilityMeter.
    /// </summary>
    public static void DepleteAbilityCallback(object _params)
    {
        Dictionary<string, object> values = (Dictionary<string, object>)_params;
        int amount = (int)values["val1"];
        GemType color = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        PlayerState player = Singleton<WPGame>.Instance.Players[1];
        int abilityCount = player.AbilitySet.Count;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState abilityState = player.AbilitySet[i];
            if (abilityState != null)
            {
                if (abilityState.Item.Form.CType == color)
                {
                    Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, -amount, false, color);
                }
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Reads the colour-or-modifier entry and the owner index and forwards both to
    /// _CanUseStealGems.
    /// </summary>
    public static bool CanUseStealGems(Dictionary<string, object> values)
    {
        object gemModifierOrType = values["TriggerMinVal2"];
        int ownerPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue;
        return _CanUseStealGems(gemModifierOrType, ownerPlayerIndex);
    }

    /// <summary>
    /// Returns true for any arguments.
    /// </summary>
    private static bool _CanUseStealGems(object val2, int ownerPlayerIndex)
    {
        return true;
    }

    /// <summary>
    /// TriggerMinVal2 holds either a GemType or a GemModifier, and the code branches on its runtime
    /// type. TriggerMinVal3 selects Random or Choose; when it is not a GemSelectionType the
    /// selection is Random.
    /// </summary>
    public static void StealGems(Dictionary<string, object> values)
    {
        int gemCount = (int)values["val1"];
        object gemModifierOrType = values["TriggerMinVal2"];
        GemSelectionType selectionType = values["TriggerMinVal3"].GetType() == typeof(GemSelectionType) ? (GemSelectionType)values["TriggerMinVal3"] : GemSelectionType.Random;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];
        // Only a modifier-based steal fired by an ability is boosted.
        if (gemModifierOrType.GetType() == typeof(GemModifier) && triggerType == ScriptTriggerType.Ability)
        {
            GemModifier gemModifier;
            // Parses the enum's name back into a GemModifier; the runtime type was checked on the
            // line above.
            gemModifier = (GemModifier)Enum.Parse(typeof(GemModifier), gemModifierOrType.ToString());
            gemCount = Singleton<BoostController>.Instance.ApplyStealGem(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, gemModifier, secondly);
        }

        switch (selectionType)
        {
            // In the random case, an entry that is neither a GemType nor a GemModifier steals
            // nothing.
            case GemSelectionType.Random:
                if (gemModifierOrType.GetType() == typeof(GemType))
                {
                    PZGameBoard.Instance.StealRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, (GemType)gemModifierOrType, triggerType);
                }
                else if (gemModifierOrType.GetType() == typeof(GemModifier))
                {
                    PZGameBoard.Instance.StealRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gemCount, (GemModifier)gemModifierOrType, triggerType);
                }
                break;

            case GemSelectionType.Choose:
                string abilityName = (string)values["AbilityName"];
                string instructions = (string)values["Instructions"];
                // The local gemCount shadows the static field, so the class name is needed to
                // store the count for the callbacks.
                AbilityTriggerScript.gemCount = gemCount;

                // gemType and gemModifier here are the static fields. One is set and the other
                // cleared, for StealGems_SelectGridCellCallback and StealGems_ConfirmedCoroutine
                // to test.
                if (gemModifierOrType.GetType() == typeof(GemType))
                {
                    gemType = (GemType)gemModifierOrType;
                    gemModifier = GemModifier.None;
                }
                else if (gemModifierOrType.GetType() == typeof(GemModifier))
                {
                    gemType = GemType.None;
                    gemModifier = (GemModifier)gemModifierOrType;
                }

                // A count of zero or below skips selection and only drops blocks.
                if (gemCount > 0)
                {
                    if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
                    {
                        Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, StealGems_ConfirmedCallback);
                    }
                    else
                    {
                        Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
                    }

                    PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
                    SelectGridCell(gemCount, StealGems_SelectGridCellCallback);
                }
                else
                {
                    PZGame.Instance.WaitAndDropBlocks();
                }
                break;
        }
    }

    /// <summary>
    /// Damages the target, then applies the negated return value of that ApplyDamage call to the
    /// owner, with an extra true flag. The owner therefore gains the amount the first call reports.
    /// </summary>
    public static void StealHealth(Dictionary<string, object> values)
    {
        int targetVal = (int)values["val1"];
        int val2 = (int)values["val2"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            bool secondly = (bool)values["Secondly"];
            val2 = Singleton<BoostController>.Instance.ApplyStealHealth(Singleton<WPGame>.Instance.currentAbilityOwner.Type, val2, secondly);
            targetVal = val2;
        }
        int remainder = Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityTarget, targetVal, false, false);
        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, -remainder, false, false, true);
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Heals by passing the negated, possibly boosted amount as damage to the owner. For example,
    /// val1 = 20 becomes ApplyDamage(owner, −20).
    /// </summary>
    public static void Heal(Dictionary<string, object> values)
    {
        int healVal = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            healVal = Singleton<BoostController>.Instance.ApplyHeal(Singleton<WPGame>.Instance.currentAbilityOwner.Type, healVal, secondly);
        }

        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, -healVal, false, false);
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds bleed to the target using val1, val2 and val3. Only val2 is boosted, and only for
    /// ability triggers.
    /// </summary>
    public static void ChanceToCauseBleed(Dictionary<string, object> values)
    {
        int val1 = (int)values["val1"];
        int val2 = (int)values["val2"];
        int val3 = (int)values["val3"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            val2 = Singleton<BoostController>.Instance.ApplyBleed(Singleton<WPGame>.Instance.currentAbilityOwner.Type, val2, secondly);
        }

        Singleton<WPGame>.Instance.currentAbilityTarget.AddBleed(val1, val2, val3);
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Schedules the pin gem count clear first. With a pin meter it then frees the owner: a pinned
    /// owner has the pin broken; an owner in submission has the flag cleared, the meter centred and
    /// the warning light switched off. The owner is healed by val1 only in those two cases.
    /// </summary>
    public static void KickoutAndGainHealth(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.ScheduleClearPinGemCount();
        int healVal = (int)values["val1"];
        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
        {
        }
        else if (Singleton<WPGame>.Instance.IsUsingPinMeter())
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.pinned)
            {
                Singleton<WPGame>.Instance.BreakPin(Singleton<WPGame>.Instance.currentAbilityOwner);
                Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, -healVal, false, false);
            }
            else if (Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission)
            {
                // The flag is cleared directly, so the meter centring and the warning light reset
                // are done right beside it.
                Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission = false;
                PinMeter.Instance.Center(true);
                Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User, false);
                Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, -healVal, false, false);
            }
        }
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Schedules the pin gem count clear, plays the stamp on the pin meter, and leaves the move to
    /// the callback.
    /// </summary>
    public static void KickoutAndMovePinBarByNotch(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.ScheduleClearPinGemCount();
        Singleton<BattleHudController>.Instance.StampEffectSequenceForNonBoardTargets(values, KickoutAndMovePinBarByNotchCallback, StampTargetEnum.PinMeter);
    }

    /// <summary>
    /// Breaks a pin or ends submission for the owner, then moves the pin meter by val1 notches. It
    /// calls ScheduleClearPinGemCount again, as the entry method did.
    /// </summary>
    public static void KickoutAndMovePinBarByNotchCallback(object _params)
    {
        Singleton<WPGame>.Instance.ScheduleClearPinGemCount();
        Dictionary<string, object> values = (Dictionary<string, object>)_params;
        int travelDistance = (int)values["val1"];
        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
        {
        }
        else if (Singleton<WPGame>.Instance.IsUsingPinMeter())
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.pinned)
            {
                Singleton<WPGame>.Instance.BreakPin(Singleton<WPGame>.Instance.currentAbilityOwner);
                // The direction depends on the owner index: index 0 moves +val1 and any other
                // index −val1. For example, val1 = 2 with owner index 1 gives −2.
                PinMeter.Instance.IncrementNotchIndex(travelDistance * (Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue != 0 ? -1 : 1), true);

            }
            else if (Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission)
            {
                Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission = false;
                Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User, false);
                PinMeter.Instance.IncrementNotchIndex(travelDistance * (Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue != 0 ? -1 : 1), true);
            }
        }
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds val2 to the countdown gems of the player named in TriggerMinVal1.
    /// </summary>
    public static void IncreaseCountdown(Dictionary<string, object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
        int value = (int)values["val2"];

        PZGameBoard.Instance.AddToCountdownGems(affectedPlayer, value);
    }

    /// <summary>
    /// Passes −val2 to the same AddToCountdownGems call that IncreaseCountdown uses.
    /// </summary>
    public static void DecreaseCountdown(Dictionary<string, object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
        int value = (int)values["val2"];

        PZGameBoard.Instance.AddToCountdownGems(affectedPlayer, -value);
    }

    /// <summary>
    /// Shares CanUseIncDecCountdown with CanUseDecreaseCountdown.
    /// </summary>
    public static bool CanUseIncreaseCountdown(Dictionary<string, object> values)
    {
        return CanUseIncDecCountdown(values);
    }

    public static bool CanUseDecreaseCountdown(Dictionary<string, object> values)
    {
        return CanUseIncDecCountdown(values);
    }

    /// <summary>
    /// Returns true for any input.
    /// </summary>
    private static bool CanUseIncDecCountdown(Dictionary<string, object> values)
    {
        return true;
    }

    /// <summary>
    /// Destroys a random area sized val1 by val2. For ability triggers the width and height are
    /// boosted separately, with the same ability colour.
    /// </summary>
    public static void DestroyRandomArea(Dictionary<string, object> values)
    {
        int areaWidth = (int)values["val1"];
        int areaHeight = (int)values["val2"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;

        if (triggerType == ScriptTriggerType.Ability)
        {
            bool secondly = (bool)values["Secondly"];

            areaWidth = Singleton<BoostController>.Instance.ApplyDestroyGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaWidth, secondly, abilityState.Item.Form.CType, GemModifier.None);
            areaHeight = Singleton<BoostController>.Instance.ApplyDestroyGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaHeight, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        PZGameBoard.Instance.DestroyRandomArea(areaWidth, areaHeight, triggerType);
    }

    /// <summary>
    /// Plays the pin meter stamp and leaves the move to MovePinBarByNotchCallback.
    /// </summary>
    public static void MovePinBarByNotch(Dictionary<string, object> values)
    {
        Singleton<BattleHudController>.Instance.StampEffectSequenceForNonBoardTargets(values, MovePinBarByNotchCallback, StampTargetEnum.PinMeter);
    }

    /// <summary>
    /// Moves the meter only when a pin meter is in use; otherwise only the state change runs. It
    /// uses the same sign rule as KickoutAndMovePinBarByNotchCallback.
    /// </summary>
    public static void MovePinBarByNotchCallback(object _params)
    {
        Dictionary<string, object> values = (Dictionary<string, object>)_params;
        int travelDistance = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (Singleton<WPGame>.Instance.IsUsingPinMeter())
        {
            PinMeter.Instance.IncrementNotchIndex(travelDistance * (Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue != 0 ? -1 : 1), true);
        }
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Uses index 0 unless the owner is the Opponent, in which case it uses 1, and adds val2 to
    /// that player's ability level for the colour.
    /// </summary>
    public static void IncreaseOwnAbilityLevel(Dictionary<string, object> values)
    {
        GemType gemType = (GemType)values["TriggerMinVal1"];
        int addition = (int)values["val2"];

        int playerIndex = 0;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 1;
        }

        Singleton<WPGame>.Instance.IncreaseAbilityLevel(playerIndex, gemType, addition);

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Chooses the other player's index, 1 unless the owner is the Opponent, and passes −val2 to
    /// IncreaseAbilityLevel.
    /// </summary>
    public static void DecreaseTheirAbilityLevel(Dictionary<string, object> values)
    {
        GemType gemType = (GemType)values["TriggerMinVal1"];
        int addition = (int)values["val2"];

        int playerIndex = 1;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 0;
        }

        Singleton<WPGame>.Instance.IncreaseAbilityLevel(playerIndex, gemType, -addition);

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    public static void IncreaseDamageWhilePinned(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.StartCoroutine(IncreaseDamageWhilePinned_Coroutine(values));
    }

    /// <summary>
    /// Waits for the pin count stamp sequence, which spawns the pinned damage modifier, and only
    /// then adds val1 for the owner's index.
    /// </summary>
    private static IEnumerator IncreaseDamageWhilePinned_Coroutine(Dictionary<string, object> values)
    {
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(values, Singleton<BattleHudController>.Instance.SpawnPinnedDamageModifier, StampTargetEnum.PinCount));
        int addition = (int)values["val1"];

        int playerIndex = 0;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 1;
        }

        Singleton<WPGame>.Instance.IncreaseDamageWhilePinned(playerIndex, addition);

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Checks the enemy first. Only when an enemy ability of the colour has CostFilled above 0 does
    /// the stamp sequence run, with val1 as an extra argument, and the steal then happens in the
    /// callback. Otherwise the state changes at once, because no callback will follow.
    /// </summary>
    public static void StealMPByColor(Dictionary<string, object> values)
    {
        int amount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];

        // The enemy index is 0 when the owner is the Opponent, otherwise 1.
        int enemyPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 0 : 1;
        PlayerState enemy = Singleton<WPGame>.Instance.Players[enemyPlayerIndex];

        int count = enemy.AbilitySet.Count;
        bool hasValidAbility = false;
        for (int i = 0; i < count; i++)
        {
            AbilityState abilityState = enemy.AbilitySet[i];
            if (abilityState != null)
            {
                if (abilityState.Item.Form.CType == gemType && (int)abilityState.CostFilled > 0)
                {
                    hasValidAbility = true;
                    break;
                }
            }
        }

        if (hasValidAbility)
        {
            Singleton<BattleHudController>.Instance.StampEffectSequenceForNonBoardTargets(values, StealMPByColorCallback, StampTargetEnum.Ability, amount);
        }
        else
        {
            ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
            if (ShouldChangeGameState(triggerType))
            {
                PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
            }
        }
    }

    /// <summary>
    /// For each enemy ability of the colour, drains val1 and takes the negated return value of
    /// FillAbilityMeter as the amount stolen. A positive amount is credited to each owner ability
    /// of the same colour, through a fly effect or, on a low-end device, at once.
    /// </summary>
    public static void StealMPByColorCallback(object _params)
    {
        Dictionary<string, object> values = (Dictionary<string, object>)_params;
        int amount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        int enemyPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 0 : 1;
        PlayerState enemy = Singleton<WPGame>.Instance.Players[enemyPlayerIndex];

        int count = enemy.AbilitySet.Count;
        for (int i = 0; i < count; i++)
        {
            AbilityState abilityState = enemy.AbilitySet[i];
            if (abilityState != null)
            {
                if (abilityState.Item.Form.CType == gemType)
                {
                    // Example: val1 = 5 and a return of −3 give an actualAmount of 3, credited to
                    // every owner ability of the colour. A return of 0 credits nothing.
                    int actualAmount = -Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, -amount, false, gemType);
                    if (actualAmount > 0)
                    {
                        // The owner index is the mirror of the enemy index: 1 when the owner is
                        // the Opponent, otherwise 0.
                        int playerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 1 : 0;
                        PlayerState player = Singleton<WPGame>.Instance.Players[playerIndex];

                        int ownerAbilityCount = player.AbilitySet.Count;
                        for (int j = 0; j < ownerAbilityCount; j++)
                        {
                            AbilityState ownerAbilityState = player.AbilitySet[j];
                            if (ownerAbilityState != null)
                            {
                                if (ownerAbilityState.Item.Form.CType == gemType)
                                {
                                    // Each owner ability gets a new dictionary carrying the
                                    // ability, the amount and the colour to FlyFXDoneCallback.
                                    Dictionary<string, object> param = new Dictionary<string, object>();
                                    param["ability"] = ownerAbilityState;
                                    param["actualAmount"] = actualAmount;
                                    param["color"] = gemType;

                                    BattleHudController bhc = Singleton<BattleHudController>.Instance;
                                    GameObject enemyIcon = null;
                                    // Icons are looked up with the same indices i and j as the
                                    // ability sets. An index past the portrait's icons, or a null
                                    // icon, leaves the icon null.
                                    HeroPortraitScript hp = bhc.GetHeroPortrait((int)enemy.allPlayersIndex);
                                    if (hp != null && i < hp.abilityIcons.Length && hp.abilityIcons[i] != null)
                                    {
                                        enemyIcon = hp.abilityIcons[i].gameObject;
                                    }

                                    GameObject ownerIcon = null;
                                    hp = bhc.GetHeroPortrait((int)player.allPlayersIndex);
                                    if (hp != null && j < hp.abilityIcons.Length && hp.abilityIcons[j] != null)
                                    {
                                        ownerIcon = hp.abilityIcons[j].gameObject;
                                    }

                                    // Both icons must exist for the credit to happen, whether
                                    // through the fly effect or directly.
                                    if (enemyIcon != null && ownerIcon != null)
                                    {
                                        // When KFFLODManager reports a low-end device, the flight
                                        // is skipped and FlyFXDoneCallback runs at once with the
                                        // owner icon's transform.
                                        if (KFFLODManager.IsLowEndDevice())
                                        {
                                            FlyFXDoneCallback(player, param, ownerIcon.transform);
                                        }
                                        else
                                        {
                                            // Note the strange ordering... this is because the bhc posts this to the ownerIcon's transform, but it should come from the enemyIcon's position.
                                            bhc.GenericFlyFX(player, enemyIcon.transform.position, ownerIcon.transform, gemType, FlyFXDoneCallback, param, bhc.AttackFlyFXPrefab);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Unpacks the dictionary built in StealMPByColorCallback and fills the owner ability by
    /// actualAmount in that colour.
    /// </summary>
    private static void FlyFXDoneCallback(PlayerState player, object _param, Transform target)
    {
        Dictionary<string, object> param = _param as Dictionary<string, object>;
        AbilityState abilityState = param["ability"] as AbilityState;
        int amount = (int)param["actualAmount"];
        GemType gemType = (GemType)param["color"];
        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
    }

    /// <summary>
    /// A positive val1 fills the owner's abilities of the colour that are not yet full. A negative
    /// val1 drains enemy abilities holding at least −val1. Zero does neither. The owner gets the
    /// damage boost of val3 for val4 only if at least one meter changed.
    /// </summary>
    public static void ChangeMPByColorForDamageBoost(Dictionary<string, object> values)
    {
        int amount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        GemType damageType = (GemType)values["TriggerMaxVal2"];
        int boostAmount = (int)values["val3"];
        int duration = (int)values["val4"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        bool hasFilledAbility = false;
        if (amount > 0)
        {
            int ownerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 1 : 0;
            PlayerState player = Singleton<WPGame>.Instance.Players[ownerIndex];
            int count = player.AbilitySet.Count;
            for (int i = 0; i < count; i++)
            {
                AbilityState abilityState = player.AbilitySet[i];
                if (abilityState != null)
                {
                    // The cast truncates CostFilled before the comparison with GetMaxFillAmount.
                    if (abilityState.Item.Form.CType == gemType && (int)abilityState.CostFilled < abilityState.GetMaxFillAmount())
                    {
                        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
                        hasFilledAbility = true;
                    }
                }
            }
        }
        else if (amount < 0)
        {
            int enemyIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 0 : 1;
            PlayerState enemy = Singleton<WPGame>.Instance.Players[enemyIndex];
            int count = enemy.AbilitySet.Count;
            for (int i = 0; i < count; i++)
            {
                AbilityState abilityState = enemy.AbilitySet[i];
                if (abilityState != null)
                {
                    // Example: val1 = −4 drains only enemy abilities with CostFilled of 4 or more;
                    // one holding 3 is left alone.
                    if (abilityState.Item.Form.CType == gemType && (int)abilityState.CostFilled >= -amount)
                    {
                        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
                        hasFilledAbility = true;
                    }
                }
            }
        }

        if (hasFilledAbility)
        {
            Singleton<WPGame>.Instance.currentAbilityOwner.AddDamageBoost(damageType, boostAmount, duration);
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Uses the same meter rules as ChangeMPByColorForDamageBoost. The reward here is a recurring
    /// effect on the owner, lasting val4, whose parameter val3 is handed to
    /// ChangeMPByColorForHealCallback.
    /// </summary>
    public static void ChangeMPByColorForHeal(Dictionary<string, object> values)
    {
        int amount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        int starCount = (int)values["val3"];
        int duration = (int)values["val4"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        bool hasFilledAbility = false;
        if (amount > 0)
        {
            int ownerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 1 : 0;
            PlayerState player = Singleton<WPGame>.Instance.Players[ownerIndex];
            int count = player.AbilitySet.Count;
            for (int i = 0; i < count; i++)
            {
                AbilityState abilityState = player.AbilitySet[i];
                if (abilityState != null)
                {
                    if (abilityState.Item.Form.CType == gemType && (int)abilityState.CostFilled < abilityState.GetMaxFillAmount())
                    {
                        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
                        hasFilledAbility = true;
                    }
                }
            }
        }
        else if (amount < 0)
        {
            int enemyIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 0 : 1;
            PlayerState enemy = Singleton<WPGame>.Instance.Players[enemyIndex];
            int count = enemy.AbilitySet.Count;
            for (int i = 0; i < count; i++)
            {
                AbilityState abilityState = enemy.AbilitySet[i];
                if (abilityState != null)
                {
                    if (abilityState.Item.Form.CType == gemType && (int)abilityState.CostFilled >= -amount)
                    {
                        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
                        hasFilledAbility = true;
                    }
                }
            }
        }

        if (hasFilledAbility)
        {
            Singleton<WPGame>.Instance.currentAbilityOwner.AddRecurringEffect(Singleton<WPGame>.Instance.currentAbilityState, duration, ChangeMPByColorForHealCallback, starCount, "ChangeMPByColorForHeal", false, true);
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Unboxes the recurring effect's parameter as an int and heals the current ability owner by
    /// that amount. It returns true every time.
    /// </summary>
    private static bool ChangeMPByColorForHealCallback(object param)
    {
        int healAmount = (int)param;
        Singleton<WPGame>.Instance.ApplyDamage(Singleton<WPGame>.Instance.currentAbilityOwner, -healAmount, false, false);

        return true;
    }

    /// <summary>
    /// Fills every ability of currentAbilityOwner whose colour matches by val1. There is no boost
    /// and no test of how full the meter is.
    /// </summary>
    public static void GenerateColorMP(Dictionary<string, object> values)
    {
        int amount = (int)values["val1"];
        GemType gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        PlayerState player = Singleton<WPGame>.Instance.currentAbilityOwner;

        var count = player.AbilitySet.Count;
        for (int i = 0; i < count; i++)
        {
            AbilityState abilityState = player.AbilitySet[i];
            if (abilityState != null)
            {
                if (abilityState.Item.Form.CType == gemType)
                {
                    Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, amount, false, gemType);
                }
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Changes the switch counter of the owner or the target by val2, then gives val3 to the
    /// owner's abilities of the TriggerMinVal4 colour.
    /// </summary>
    public static void ChangeTagCounterChargeMPByColor(Dictionary<string, object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
        int amount = (int)values["val2"];
        int mpAmount = (int)values["val3"];
        GemType gemType = (GemType)values["TriggerMinVal4"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        PlayerState player = affectedPlayer == GemModifierData.AffectedPlayer.Owner ? Singleton<WPGame>.Instance.currentAbilityOwner : Singleton<WPGame>.Instance.currentAbilityTarget;
        int switchCounter = Singleton<WPGame>.Instance.GetSwitchCounter(player.Type.IntValue);

        // An increase always goes through, but a decrease needs a counter above 0. For example,
        // val2 = −1 with a counter of 0 changes nothing and gives no MP.
        if (amount > 0 || (amount < 0 && switchCounter > 0))
        {
            Singleton<WPGame>.Instance.AddSwitchCounter(player.Type.IntValue, amount);
            PlayerState playerOwner = Singleton<WPGame>.Instance.currentAbilityOwner; //owner must be the person affected by this effect.

            int count = playerOwner.AbilitySet.Count;
            for (int i = 0; i < count; i++)
            {
                AbilityState abilityState = playerOwner.AbilitySet[i];
                if (abilityState != null)
                {
                    if (abilityState.Item.Form.CType == gemType)
                    {
                        Singleton<BattleHudController>.Instance.FillAbilityMeter(abilityState, mpAmount, false, gemType);
                    }
                }
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds val1 to the pin meter's freeze counter.
    /// </summary>
    public static void StopPinBarMovement(Dictionary<string, object> values)
    {
        int val1 = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        PinMeter.Instance.AddFreezeCounter(val1);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// The sign of val2 chooses the player: positive means the owner, negative the target, zero −1.
    /// AddToGemCounter then receives that index, the modifier and val2.
    /// </summary>
    public static void ChangeModStrength(Dictionary<string, object> values)
    {
        GemModifier customModifierTriggerType = (GemModifier)values["TriggerMinVal1"];
        int val1 = (int)values["val2"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        int targetPlayer = val1 > 0 ? Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue :
            val1 < 0 ? Singleton<WPGame>.Instance.currentAbilityTarget.Type.IntValue :
            -1;

        PZGameBoard.Instance.AddToGemCounter(targetPlayer, customModifierTriggerType, val1);

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// The area sizes come from val1 and val2 only when both bounds of each are ints, otherwise 1,
    /// and ability triggers boost them. The help asks for one pick with the area flag. The sizes
    /// are stored in static fields so the select callback can pass them to AddSelectedArea.
    /// </summary>
    public static void ChooseAreaAndModify(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        // Example: TriggerMinVal1 and TriggerMaxVal1 both ints with val1 = 3, but TriggerMinVal2 a
        // GemType, give a 3 by 1 area.
        areaXSize = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        areaYSize = values["TriggerMinVal2"].GetType() == typeof(int) && values["TriggerMaxVal2"].GetType() == typeof(int) ? (int)values["val2"] : 1;

        int defaultCount = 1;
        gemModifier = (GemModifier)values["TriggerMinVal3"];
        gemModifierParam1 = values["TriggerMinVal4"];
        gemModifierParam2 = values["TriggerMaxVal4"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            bool secondly = (bool)values["Secondly"];

            areaXSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaXSize, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
            areaYSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaYSize, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, defaultCount, ChooseAreaAndModify_ConfirmedCallback, false, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(defaultCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(defaultCount, ChooseAreaAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Same set-up as ChooseAreaAndModify, without modifier data. The AbilityState entry is read
    /// only for ability triggers.
    /// </summary>
    public static void ChooseAreaAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        areaXSize = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        areaYSize = values["TriggerMinVal2"].GetType() == typeof(int) && values["TriggerMaxVal2"].GetType() == typeof(int) ? (int)values["val2"] : 1;
        int defaultCount = 1;

        //adjust for ability
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values["AbilityState"] as AbilityState;
            bool secondly = (bool)values["Secondly"];

            areaXSize = Singleton<BoostController>.Instance.ApplyDestroyGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaXSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = Singleton<BoostController>.Instance.ApplyDestroyGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaYSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, defaultCount, ChooseAreaAndDestroy_ConfirmedCallback, false, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(defaultCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(defaultCount, ChooseAreaAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Area pick that recolours to the TriggerMinVal3 colour. Its sizes are boosted as in
    /// ChooseAreaAndModify, but with GemModifier.None.
    /// </summary>
    public static void ChooseAreaAndSwapColor(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        areaXSize = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        areaYSize = values["TriggerMinVal2"].GetType() == typeof(int) && values["TriggerMaxVal2"].GetType() == typeof(int) ? (int)values["val2"] : 1;
        int defaultCount = 1;

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values["AbilityState"] as AbilityState;
            bool secondly = (bool)values["Secondly"];

            areaXSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaXSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaYSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, defaultCount, ChooseAreaAndSwapColor_ConfirmedCallback, false, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(defaultCount);
        }

        // gemType is set after the help is shown but before SelectGridCell, so the confirmed
        // coroutine finds the colour whenever the pick completes.
        gemType = (GemType)values["TriggerMinVal3"];

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(defaultCount, ChooseAreaAndSwapColor_SelectGridCellCallback);
    }

    /// <summary>
    /// Area pick with no boost. The confirmed coroutine shuffles the bounding box of the picked
    /// cells.
    /// </summary>
    public static void ChooseAreaAndShuffle(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        areaXSize = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        areaYSize = values["TriggerMinVal2"].GetType() == typeof(int) && values["TriggerMaxVal2"].GetType() == typeof(int) ? (int)values["val2"] : 1;
        int defaultCount = 1;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, 1, ChooseAreaAndShuffle_ConfirmedCallback, false, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(defaultCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(defaultCount, ChooseAreaAndShuffle_SelectGridCellCallback);
    }

    /// <summary>
    /// Takes the sizes directly from val1 and val2, boosts them for ability triggers, and leaves
    /// the choice of cells to ModifyRandomAreaCoroutine.
    /// </summary>
    public static void ModifyRandomArea(Dictionary<string, object> values)
    {
        areaXSize = (int)values["val1"];
        areaYSize = (int)values["val2"];

        gemModifier = (GemModifier)values["TriggerMinVal3"];
        gemModifierParam1 = values["TriggerMinVal4"];
        gemModifierParam2 = values["TriggerMaxVal4"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            bool secondly = (bool)values["Secondly"];

            areaXSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaXSize, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
            areaYSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaYSize, secondly, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        Singleton<WPGame>.Instance.StartCoroutine(ModifyRandomAreaCoroutine());
    }

    /// <summary>
    /// Picks a random top-left corner and gathers the cells in the area that hold a block. It
    /// stamps them if the modifier is visible to the owner, then applies the modifier cell by cell.
    /// </summary>
    private static IEnumerator ModifyRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();

        // The bound passed is gridWidth − areaXSize + 1, for example 8 − 3 + 1 = 6 for a grid 8
        // wide and an area 3 wide. Null cells and cells without a block are skipped below.
        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);

        for (int ym = 0; ym < areaYSize; ym++)
        {
            for (int xm = 0; xm < areaXSize; xm++)
            {
                PZGameGridCell checkGridCell = PZGameBoard.Instance.GetGridCell(col + xm, row + ym);
                if (checkGridCell != null && checkGridCell.block != null)
                {
                    selectedGridCells.Add(checkGridCell);
                }
            }
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gridCell = selectedGridCells[i];
            if (gridCell != null && gridCell.block != null)
            {
                // When SetGemModifier returns false and the modifier is visible, a match effect
                // plays on the cell. The stamps are removed in either case.
                if (!(PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gridCell, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState)))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gridCell.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Recolours a random area to TriggerMinVal3. The sizes and the colour go to static fields for
    /// SwapColorRandomAreaCoroutine.
    /// </summary>
    public static void SwapColorRandomArea(Dictionary<string, object> values)
    {
        areaXSize = (int)values["val1"];
        areaYSize = (int)values["val2"];
        gemType = (GemType)values["TriggerMinVal3"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values["AbilityState"] as AbilityState;
            bool secondly = (bool)values["Secondly"];

            areaXSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaXSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = Singleton<BoostController>.Instance.ApplyModGemAreaCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, areaYSize, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        Singleton<WPGame>.Instance.StartCoroutine(SwapColorRandomAreaCoroutine());
    }

    /// <summary>
    /// Picks the area the same way as ModifyRandomAreaCoroutine, but the stamp always plays, and
    /// each block is recoloured, unstamped and given a match effect.
    /// </summary>
    private static IEnumerator SwapColorRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();

        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);


        for (int ym = 0; ym < areaYSize; ym++)
        {
            for (int xm = 0; xm < areaXSize; xm++)
            {
                PZGameGridCell checkGridCell = PZGameBoard.Instance.GetGridCell(col + xm, row + ym);
                if (checkGridCell != null && checkGridCell.block != null)
                {
                    selectedGridCells.Add(checkGridCell);
                }
            }
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gridCell = selectedGridCells[i];
            if (gridCell != null && gridCell.block != null)
            {
                gridCell.block.ChangeGemType(gemType);
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gridCell.block);
                Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Passes the unboosted sizes from val1 and val2 to the parameterless
    /// ShuffleRandomAreaCoroutine.
    /// </summary>
    public static void ShuffleRandomArea(Dictionary<string, object> values)
    {
        areaXSize = (int)values["val1"];
        areaYSize = (int)values["val2"];

        Singleton<WPGame>.Instance.StartCoroutine(ShuffleRandomAreaCoroutine());
    }

    /// <summary>
    /// Stamps the area and clears the stamps, then shuffles the same rectangle at col and row,
    /// waiting for it to finish before dropping blocks.
    /// </summary>
    private static IEnumerator ShuffleRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();

        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);

        for (int ym = 0; ym < areaYSize; ym++)
        {
            for (int xm = 0; xm < areaXSize; xm++)
            {
                PZGameGridCell checkGridCell = PZGameBoard.Instance.GetGridCell(col + xm, row + ym);
                if (checkGridCell != null && checkGridCell.block != null)
                {
                    selectedGridCells.Add(checkGridCell);
                }
            }
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells, false, false, false));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gridCell = selectedGridCells[i];
            if (gridCell != null && gridCell.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gridCell.block);
            }
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(PZGameBoard.Instance.ShuffleCoroutine(null, col, row, areaXSize, areaYSize, false, false, false));

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Colour-filtered pick. Selection opens only if the boosted count is positive and the board
    /// holds a block of the colour. The colour also goes to SelectGridCell for the AI.
    /// </summary>
    public static void ChooseGemsByColorAndDestroy(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        gemType = (GemType)values["TriggerMinVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values["AbilityState"] as AbilityState;
            bool secondly = (bool)values["Secondly"];

            gemCount = Singleton<BoostController>.Instance.ApplyDestroyGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType) > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsByColorAndDestroy_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsByColorAndDestroy_SelectGridCellCallback, ChooseGemsByColorAndDestroy_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Colour-filtered modify. The boost is looked up with GemType.None and the modifier, not with
    /// the colour.
    /// </summary>
    public static void ChooseGemsByColorAndModify(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        gemType = (GemType)values["TriggerMinVal2"];
        gemModifier = (GemModifier)values["TriggerMaxVal2"];
        gemModifierParam1 = values["TriggerMinVal3"];
        gemModifierParam2 = values["TriggerMaxVal3"];
        gemModifierAbilityState = values["AbilityState"] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, GemType.None, gemModifier);
        }

        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType) > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsByColorAndModify_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsByColorAndModify_SelectGridCellCallback, ChooseGemsByColorAndModify_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Lets the owner pick blocks of gemType and recolours them to gemType2. The boost is looked up
    /// with gemType2.
    /// </summary>
    public static void ChooseGemsByColorAndSwapColor(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];
        gemCount = (int)values["val1"];
        gemType = (GemType)values["TriggerMinVal2"];
        gemType2 = (GemType)values["TriggerMaxVal2"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        bool secondly = (bool)values["Secondly"];

        if (triggerType == ScriptTriggerType.Ability)
        {
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, gemType2, GemModifier.None);
        }

        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType) > 0)
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, gemCount, ChooseGemsByColorAndSwapColor_ConfirmedCallback);
            }
            else
            {
                Singleton<AbilityHelp>.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsByColorAndSwapColor_SelectGridCellCallback, ChooseGemsByColorAndSwapColor_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }
    /// <summary>
    /// Does nothing when val2 is 0 or less. Otherwise it extends an existing
    /// SkipNumberOfTurnsCallback effect on the chosen player instead of adding a second one.
    /// </summary>
    public static void SkipNumberOfTurns(Dictionary<string, object> values)
    {
        GemModifierData.AffectedPlayer assignedTo = (GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
        int val2 = (int)values["val2"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (val2 > 0)
        {
            PlayerState assignedPlayer = assignedTo != GemModifierData.AffectedPlayer.Owner ? Singleton<WPGame>.Instance.currentAbilityOwner : Singleton<WPGame>.Instance.currentAbilityTarget;

            PlayerState.RecurringEffectInfo recurringEffectInfo = assignedPlayer.FindRecurringEffect(SkipNumberOfTurnsCallback);
            if (recurringEffectInfo != null)
            {
                // Example: an effect with 2 turns left and val2 = 3 leaves that one effect with 5
                // turns.
                recurringEffectInfo.turnsLeft += val2;
            }
            else
            {
                assignedPlayer.AddRecurringEffect(Singleton<WPGame>.Instance.currentAbilityState, val2, SkipNumberOfTurnsCallback, null, "SkipNumberOfTurns", true, false);
            }
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Returns true only when the owner is neither pinned nor in submission and no extra turn is
    /// being taken.
    /// </summary>
    public static bool SkipNumberOfTurnsCallback(object param)
    {
        return !Singleton<WPGame>.Instance.currentAbilityOwner.pinned && !Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission && !Singleton<WPGame>.Instance.takingExtraTurn;
    }

    /// <summary>
    /// Picks up to val1 distinct rows by drawing from a shrinking list. A val1 above gridHeight
    /// stops once every row is taken. Cells that hold blocks are gathered for the stamp effect.
    /// </summary>
    public static void RandomShuffleRow(Dictionary<string, object> values)
    {
        int count = (int)values["val1"];

        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> rows = new List<int>();
        List<int> possibleRows = new List<int>();
        PZGameBoard gameBoard = PZGameBoard.Instance;
        for (int i = 0; i < gameBoard.gridHeight; i++)
        {
            possibleRows.Add(i);
        }

        for (int m = 0; m < count && possibleRows.Count > 0; m++)
        {
            int randIndx = LORNETIARandom.GetRandomIndex(possibleRows.Count);
            int row = possibleRows[randIndx];
            rows.Add(row);
            // Removing the drawn index keeps later draws from picking the same row again.
            possibleRows.RemoveAt(randIndx);

            for (int i = 0; i < gameBoard.gridWidth; i++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(i, row);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        Singleton<WPGame>.Instance.StartCoroutine(ShuffleRowsCoroutine(selectedGridCells, rows));
    }

    /// <summary>
    /// Runs the stamps and clears them, then starts one shuffle per row before waiting on any, so
    /// the rows shuffle together and the total wait is set by the slowest one.
    /// </summary>
    private static IEnumerator ShuffleRowsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> rows)
    {
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells, false, false, false));

        for (int m = 0; m < selectedGridCells.Count; m++)
        {
            PZGameGridCell checkGridCell = selectedGridCells[m];
            if (checkGridCell != null && checkGridCell.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(checkGridCell.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;

        List<Coroutine> enumerators = new List<Coroutine>();
        for (int m = 0; m < rows.Count; m++)
        {
            int row = rows[m];
            // Each call covers one row starting at column 0, with −1 passed as the width.
            enumerators.Add(Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(board.ShuffleCoroutine(null, 0, row, -1, 1, false, false, false)));
        }

        // Waits on each started shuffle in turn; null handles are skipped.
        for (int m = 0; m < enumerators.Count; m++)
        {
            if (enumerators[m] != null)
            {
                yield return enumerators[m];
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column version of RandomShuffleRow. It draws up to val1 distinct columns without repeats.
    /// </summary>
    public static void RandomShuffleColumn(Dictionary<string, object> values)
    {
        int count = (int)values["val1"];

        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> columns = new List<int>();
        List<int> possibleColumns = new List<int>();
        PZGameBoard gameBoard = PZGameBoard.Instance;
        for (int i = 0; i < gameBoard.gridWidth; i++)
        {
            possibleColumns.Add(i);
        }

        for (int m = 0; m < count && possibleColumns.Count > 0; m++)
        {
            int randIndx = LORNETIARandom.GetRandomIndex(possibleColumns.Count);
            int col = possibleColumns[randIndx];
            columns.Add(col);
            possibleColumns.RemoveAt(randIndx);

            for (int i = 0; i < gameBoard.gridHeight; i++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col, i);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        Singleton<WPGame>.Instance.StartCoroutine(ShuffleColumnsCoroutine(selectedGridCells, columns));
    }

    /// <summary>
    /// Column counterpart of ShuffleRowsCoroutine, passing −1 as the height.
    /// </summary>
    private static IEnumerator ShuffleColumnsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> columns)
    {
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells, false, false, false));

        for (int m = 0; m < selectedGridCells.Count; m++)
        {
            PZGameGridCell checkGridCell = selectedGridCells[m];
            if (checkGridCell != null && checkGridCell.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(checkGridCell.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;

        List<Coroutine> enumerators = new List<Coroutine>();
        for (int m = 0; m < columns.Count; m++)
        {
            int col = columns[m];
            enumerators.Add(Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(board.ShuffleCoroutine(null, col, 0, 1, -1, false, false, false)));

        }
        for (int m = 0; m < enumerators.Count; m++)
        {
            if (enumerators[m] != null)
            {
                yield return enumerators[m];
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// A human or the AI picks rows, and ChooseShuffleRow_ConfirmedCallback passes them to
    /// ShuffleRowsCoroutine. No boost applies.
    /// </summary>
    public static void ChooseShuffleRow(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseShuffleRow_ConfirmedCallback, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseShuffleRow_SelectGridCellCallback);
    }

    /// <summary>
    /// Column counterpart of ChooseShuffleRow, with the column help flags true, false.
    /// </summary>
    public static void ChooseShuffleColumn(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseShuffleColumn_ConfirmedCallback, true, false);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseShuffleColumn_SelectGridCellCallback);
    }

    /// <summary>
    /// Draws rows the same way as RandomShuffleRow, but SwapRowsCoroutine swaps them instead of
    /// shuffling them.
    /// </summary>
    public static void RandomSwapRow(Dictionary<string, object> values)
    {
        int count = (int)values["val1"];

        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> rows = new List<int>();
        List<int> possibleRows = new List<int>();
        PZGameBoard gameBoard = PZGameBoard.Instance;
        for (int i = 0; i < gameBoard.gridHeight; i++)
        {
            possibleRows.Add(i);
        }

        for (int m = 0; m < count && possibleRows.Count > 0; m++)
        {
            int randIndx = LORNETIARandom.GetRandomIndex(possibleRows.Count);
            int row = possibleRows[randIndx];
            rows.Add(row);
            possibleRows.RemoveAt(randIndx);

            for (int i = 0; i < gameBoard.gridWidth; i++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(i, row);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        Singleton<WPGame>.Instance.StartCoroutine(SwapRowsCoroutine(selectedGridCells, rows));
    }

    /// <summary>
    /// Swaps each row in the list with the next one, column by column, which rotates contents
    /// around the picked rows. With fewer than two rows nothing moves.
    /// </summary>
    private static IEnumerator SwapRowsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> rows)
    {
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells, false, false, false));

        for (int m = 0; m < selectedGridCells.Count; m++)
        {
            PZGameGridCell checkGridCell = selectedGridCells[m];
            if (checkGridCell != null && checkGridCell.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(checkGridCell.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;

        // Example: rows [2, 5, 1]. Swapping 2 with 5 and then 5 with 1 leaves row 2 with the old
        // row 5, row 5 with the old row 1, and row 1 with the old row 2.
        for (int i = 0; i < rows.Count - 1; i++)
        {
            int row1 = rows[i];
            int row2 = rows[i + 1];
            for (int m = 0; m < board.gridWidth; m++)
            {
                PZGameGridCell gc1 = board.GetGridCell(m, row1);
                PZGameGridCell gc2 = board.GetGridCell(m, row2);
                board.SwapBlocks(gc1, gc2, false);
            }
        }

        // Polls once per frame until the board reports that all block moves are done, so the drop
        // starts only after the swaps settle.
        while (!board.IsDoneMovingBlocks())
        {
            yield return null;
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column version of RandomSwapRow.
    /// </summary>
    public static void RandomSwapColumn(Dictionary<string, object> values)
    {
        int count = (int)values["val1"];

        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> columns = new List<int>();
        List<int> possibleColumns = new List<int>();
        PZGameBoard gameBoard = PZGameBoard.Instance;
        for (int i = 0; i < gameBoard.gridWidth; i++)
        {
            possibleColumns.Add(i);
        }

        for (int m = 0; m < count && possibleColumns.Count > 0; m++)
        {
            int randIndx = LORNETIARandom.GetRandomIndex(possibleColumns.Count);
            int col = possibleColumns[randIndx];
            columns.Add(col);
            possibleColumns.RemoveAt(randIndx);

            for (int i = 0; i < gameBoard.gridHeight; i++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col, i);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        Singleton<WPGame>.Instance.StartCoroutine(SwapColumnsCoroutine(selectedGridCells, columns));
    }

    /// <summary>
    /// Column counterpart of SwapRowsCoroutine. It swaps each listed column with the next one, row
    /// by row.
    /// </summary>
    private static IEnumerator SwapColumnsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> columns)
    {
        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells, false, false, false));

        for (int m = 0; m < selectedGridCells.Count; m++)
        {
            PZGameGridCell checkGridCell = selectedGridCells[m];
            if (checkGridCell != null && checkGridCell.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(checkGridCell.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;

        for (int i = 0; i < columns.Count - 1; i++)
        {
            int col1 = columns[i];
            int col2 = columns[i + 1];
            for (int m = 0; m < board.gridHeight; m++)
            {
                PZGameGridCell gc1 = board.GetGridCell(col1, m);
                PZGameGridCell gc2 = board.GetGridCell(col2, m);
                board.SwapBlocks(gc1, gc2, false);
            }
        }

        while (!board.IsDoneMovingBlocks())
        {
            yield return null;
        }

        PZGame.Instance.WaitAndDropBlocks();
    }


    /// <summary>
    /// A human or the AI picks rows, which ChooseSwapRow_ConfirmedCallback passes to
    /// SwapRowsCoroutine. No boost applies.
    /// </summary>
    public static void ChooseSwapRow(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseSwapRow_ConfirmedCallback, false, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseSwapRow_SelectGridCellCallback);
    }

    /// <summary>
    /// Passes only true after the callback, leaving the remaining help flags to ShowAbilityHelp's
    /// defaults.
    /// </summary>
    public static void ChooseSwapColumn(Dictionary<string, object> values)
    {
        string abilityName = (string)values["AbilityName"];
        string instructions = (string)values["Instructions"];

        int minVal1 = values["TriggerMinVal1"].GetType() == typeof(int) && values["TriggerMaxVal1"].GetType() == typeof(int) ? (int)values["val1"] : 1;
        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.ShowAbilityHelp(abilityName, instructions, minVal1, ChooseSwapColumn_ConfirmedCallback, true);
        }
        else
        {
            Singleton<AbilityHelp>.Instance.SetupForAI(minVal1);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(minVal1, ChooseSwapColumn_SelectGridCellCallback);
    }

    /// <summary>
    /// A positive val2 adds a damage boost of that size for the colour to the owner, lasting val3.
    /// A negative val2 goes to the other player as a negative boost. Zero does nothing.
    /// </summary>
    public static void ChangeGemDamageByColor(Dictionary<string, object> values)
    {
        GemType gemType = (GemType)values["TriggerMinVal1"];
        int mod = (int)values["val2"];
        int turnsLeft = (int)values["val3"];

        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];

        if (mod > 0)
        {
            int ownerPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 1 : 0;
            PlayerState player = Singleton<WPGame>.Instance.Players[ownerPlayerIndex];
            player.AddDamageBoost(gemType, mod, turnsLeft);
        }
        else if (mod < 0)
        {
            int opponentPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 0 : 1;
            PlayerState opponent = Singleton<WPGame>.Instance.Players[opponentPlayerIndex];
            opponent.AddDamageBoost(gemType, mod, turnsLeft);
        }

        if (ShouldChangeGameState(triggerType))
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Frees the owner from a pin or submission, as KickoutAndGainHealth does, then changes val1
    /// random gems to TriggerMinVal2. The count is boosted for every trigger type, using the
    /// AbilityState's colour, so that entry must be present.
    /// </summary>
    public static void KickoutAndSwapRandomGems(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.ScheduleClearPinGemCount();
        int gemCount = (int)values["val1"];
        AbilityState abilityState = values["AbilityState"] as AbilityState;
        bool secondly = (bool)values["Secondly"];

        gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        GemType targetGemType = (GemType)values["TriggerMinVal2"];
        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
        {
        }
        else if (Singleton<WPGame>.Instance.IsUsingPinMeter())
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.pinned)
            {
                Singleton<WPGame>.Instance.BreakPin(Singleton<WPGame>.Instance.currentAbilityOwner);
            }
            else if (Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission)
            {
                Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission = false;
                Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User, false);
                PinMeter.Instance.Center(true);
            }
        }

        // Passes GemType.None as the source colour, where the ByColor variant passes
        // TriggerMinVal2. The trailing true is the same in both.
        PZGameBoard.Instance.SwapColorsRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue,
            gemCount, GemType.None, targetGemType, true);
    }

    /// <summary>
    /// Unlike KickoutAndSwapRandomGems, the boost applies only to ability triggers, and
    /// TriggerMinVal2 is passed as the source colour while TriggerMaxVal2 is the target.
    /// </summary>
    public static void KickoutAndSwapRandomGemsByColor(Dictionary<string, object> values)
    {
        Singleton<WPGame>.Instance.ScheduleClearPinGemCount();
        int gemCount = (int)values["val1"];
        ScriptTriggerType triggerType = (ScriptTriggerType)values["TriggerType"];
        if (triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values["AbilityState"] as AbilityState;
            bool secondly = (bool)values["Secondly"];
            gemCount = Singleton<BoostController>.Instance.ApplyModGemCount(Singleton<WPGame>.Instance.currentAbilityOwner.Type, gemCount, secondly, abilityState.Item.Form.CType, GemModifier.None);
        }

        GemType swapGemType = (GemType)values["TriggerMinVal2"];
        GemType targetGemType = (GemType)values["TriggerMaxVal2"];
        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
        {
        }
        else if (Singleton<WPGame>.Instance.IsUsingPinMeter())
        {
            if (Singleton<WPGame>.Instance.currentAbilityOwner.pinned)
            {
                Singleton<WPGame>.Instance.BreakPin(Singleton<WPGame>.Instance.currentAbilityOwner);
            }
            else if (Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission)
            {
                Singleton<WPGame>.Instance.currentAbilityOwner.inSubmission = false;
                Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User, false);
                PinMeter.Instance.Center(true);
            }
        }

        PZGameBoard.Instance.SwapColorsRandomGems(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue,
            gemCount, swapGemType, targetGemType, true);
    }

    /// <summary>
    /// Routes a selection request. A CPU owner gets RunSelectGridCellAI with the count, both
    /// callbacks and the colour filter. A human gets the select state for their side and
    /// PZGame.SelectGridCell, which receives neither the count nor the colour. This is why
    /// GridCellSelected can re-arm a human pick by passing −1.
    /// </summary>
    private static void SelectGridCell(int count, Action<PZGameGridCell> callback, Action updateCallback = null, GemType matchGemType = GemType.None)
    {
        int ownerPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.Opponent ? 1 : 0;

        if (Singleton<WPGame>.Instance.IsCPU(ownerPlayerIndex))
        {
            Singleton<WPGame>.Instance.RunSelectGridCellAI(ownerPlayerIndex, count, callback, updateCallback, matchGemType);
        }
        else
        {
            // Owner index 1 maps to selectGridCellOpponent and 0 to selectGridCellPlayer.
            Singleton<WPGame>.Instance.SetGameState(ownerPlayerIndex == 1 ? GameState.selectGridCellOpponent : GameState.selectGridCellPlayer);
            PZGame.Instance.SelectGridCell(callback, updateCallback);
        }
    }

    /// <summary>
    /// Passes row = true, so a click adds or removes a whole row in AbilityHelp.
    /// </summary>
    private static void ChooseRowAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseRowAndDestroy_SelectGridCellCallback, ChooseRowAndDestroy_ConfirmedCallback, true);
    }

    /// <summary>
    /// Turns the picked rows into indices and destroys them at once, with no stamp sequence. It
    /// hides the help only when the owner is human.
    /// </summary>
    private static void ChooseRowAndDestroy_ConfirmedCallback()
    {
        List<PZGameGridCell> selectedRows = Singleton<AbilityHelp>.Instance.SelectedRows;
        int[] rowIndices = new int[selectedRows.Count];
        for (int i = 0; i < selectedRows.Count; i++)
        {
            rowIndices[i] = selectedRows[i].gridRow;
        }

        PZGameBoard.Instance.DestroyGemsInRows(rowIndices);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Single-cell pick with no filter. Any cell with a block can be added or removed.
    /// </summary>
    private static void ChooseGemsAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseGemsAndDestroy_SelectGridCellCallback, ChooseGemsAndDestroy_ConfirmedCallback);
    }

    /// <summary>
    /// Runs the destroy as a coroutine on WPGame because it has to wait for the stamp sequence.
    /// </summary>
    private static void ChooseGemsAndDestroy_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsAndDestroy_ConfirmedCoroutine());
    }

    private static IEnumerator ChooseGemsAndDestroy_ConfirmedCoroutine()
    {
        // Copies the selection before yielding. For the AI, GridCellSelected clears AbilityHelp's
        // selection right after calling this confirm, and the coroutine runs up to its first yield
        // inside that call.
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gridCell = selectedGridCells[i];

            // Skips blocks that are already being destroyed, so no block is destroyed twice.
            if (gridCell != null && gridCell.block != null && !gridCell.block.isBeingDestroyed)
            {
                // MatchList is cleared and given a one-cell match for each block, so each
                // destruction sees only its own match.
                Singleton<WPGame>.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gridCell);
                Singleton<WPGame>.Instance.MatchList.Add(gemMatch);
                Singleton<BattleHudController>.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);
                PZGame.Instance.DestroyBlock(gridCell.block, gemMatch, null, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Runs during selection. Once the board has no blocks and all destruction has finished, it
    /// reshuffles so the board is not left empty.
    /// </summary>
    private static void ChooseGemsAndDestroy_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks())
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Single-cell pick with no filter. The modifier is applied only after confirmation.
    /// </summary>
    private static void ChooseGemsAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseGemsAndModify_SelectGridCellCallback, ChooseGemsAndModify_ConfirmedCallback);
    }

    /// <summary>
    /// Toggles the clicked cell in AbilityHelp. A cell already selected is removed; for an area
    /// this clears the whole selection, and for a row or column pick it removes that line. An
    /// unselected cell is added as an area, row, column or single cell. A null cell, or a cell
    /// without a block, changes nothing.
    /// </summary>
    private static void GridCellSelected(PZGameGridCell gc,
        Action<PZGameGridCell> selectedCallback,
        Action confirmCallback,
        bool row = false,
        bool col = false,
        bool area = false,
        int xSize = 0,
        int ySize = 0)
    {
        // remove or add gc to list
        if (gc != null && gc.block != null)
        {
            if (Singleton<AbilityHelp>.Instance.IsGridCellSelected(gc))
            {
                if (area)
                {
                    Singleton<AbilityHelp>.Instance.ClearSelectedGridCells();
                }
                else if (row)
                {
                    Singleton<AbilityHelp>.Instance.RemoveSelectedRow(gc);
                }
                else if (col)
                {
                    Singleton<AbilityHelp>.Instance.RemoveSelectedColumn(gc);
                }
                else
                {
                    Singleton<AbilityHelp>.Instance.RemoveSelectedGridCell(gc);
                }
            }
            else
            {
                if (area)
                {
                    Singleton<AbilityHelp>.Instance.AddSelectedArea(gc, xSize, ySize);
                }
                else if (row)
                {
                    Singleton<AbilityHelp>.Instance.AddSelectedRow(gc);
                }
                else if (col)
                {
                    Singleton<AbilityHelp>.Instance.AddSelectedColumn(gc);
                }
                else
                {
                    Singleton<AbilityHelp>.Instance.AddSelectedGridCell(gc);
                }
            }
        }

        //only keep running the coroutine if the current ownerPlayerIndex is a human
        if (Singleton<WPGame>.Instance.IsHuman(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            int matchCount = -1;  //done selecting
            SelectGridCell(matchCount, selectedCallback);
        }
        else if (gc == null)
        {
            if (confirmCallback != null)
            {
                confirmCallback();
            }
            Singleton<AbilityHelp>.Instance.ClearSelectedGridCells();
        }
    }

    /// <summary>
    /// Runs the modify on WPGame as a coroutine, because it waits for stamps and pauses between
    /// cells.
    /// </summary>
    private static void ChooseGemsAndModify_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsAndModify_ConfirmedCoroutine());
    }

    private static IEnumerator ChooseGemsAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        // Stamps only when the modifier is visible to the owner, so a modifier hidden from the
        // owner gets no stamp.
        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                if (!(PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState)))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
                // A 0.1 second pause after each cell staggers the changes; the area and line
                // modify coroutines have no such pause.
                yield return new WaitForSeconds(.1f);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// A null cell passes through to end AI selection. A block already of the target colour, or an
    /// empty cell, is refused, and selection is re-armed without any change.
    /// </summary>
    private static void ChooseGemsAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || gc.block != null && gc.block.gemType != gemType)
        {
            GridCellSelected(gc, ChooseGemsAndSwapColor_SelectGridCellCallback, ChooseGemsAndSwapColor_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsAndSwapColor_SelectGridCellCallback);
        }
    }

    /// <summary>
    /// Starts the recolour coroutine on WPGame.
    /// </summary>
    private static void ChooseGemsAndSwapColor_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Copies the selection, hides a human's help, and waits for the stamps. It then recolours each
    /// picked block to gemType, removes its stamps and plays a match effect.
    /// </summary>
    private static IEnumerator ChooseGemsAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                gc.block.ChangeGemType(gemType);
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
                Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Accepts null to finish, or a block that is not already Submission and matches
    /// replacedGemType, with None matching any colour. Anything else only re-arms selection.
    /// </summary>
    private static void GenericSubmission_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || gc.block != null && gc.block.GetGemModifier() != GemModifier.Submission &&
            (replacedGemType == GemType.None || replacedGemType == gc.block.gemType))
        {
            GridCellSelected(gc, GenericSubmission_SelectGridCellCallback, GenericSubmission_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, GenericSubmission_SelectGridCellCallback);
        }
    }

    private static void GenericSubmission_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(GenericSubmission_ConfirmedCoroutine());
    }

    /// <summary>
    /// Applies Submission with submissionGemCountdown to each picked block, recolouring it first
    /// when gemType is not None, then starts the submission directly.
    /// </summary>
    private static IEnumerator GenericSubmission_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(GemModifier.Submission, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                if (gemType != GemType.None)
                {
                    // Recolouring comes before the stamp removal and before the Submission
                    // modifier is set.
                    gc.block.ChangeGemType(gemType);
                }

                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);

                // The countdown goes as the first modifier parameter and null as the second, with
                // the owner's index and a trailing true.
                gc.block.SetGemModifier(GemModifier.Submission, submissionGemCountdown, null, gemModifierAbilityState, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, true);

                if (GemModifierDataManager.IsGemModifierVisible(GemModifier.Submission, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                {
                    Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }
            }
        }

        // Unlike the random path, the chosen path calls GenericSubmission_Start itself once the
        // loop is done.
        GenericSubmission_Start();
    }

    /// <summary>
    /// Row pick for a modify effect. The whole row toggles on each click.
    /// </summary>
    private static void ChooseRowAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseRowAndModify_SelectGridCellCallback, ChooseRowAndModify_ConfirmedCallback, true);
    }

    private static void ChooseRowAndModify_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseRowAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Copies the selected cells, not the row list, so every cell in the chosen rows is handled. It
    /// stamps when the modifier is visible and sets the modifier per cell, without pausing.
    /// </summary>
    private static IEnumerator ChooseRowAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                if (!(PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState)))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column pick for a modify effect. The whole column toggles on each click.
    /// </summary>
    private static void ChooseColumnAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseColumnAndModify_SelectGridCellCallback, ChooseColumnAndModify_ConfirmedCallback, false, true);
    }

    private static void ChooseColumnAndModify_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseColumnAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Same steps as ChooseRowAndModify_ConfirmedCoroutine for the cells of the picked columns.
    /// </summary>
    private static IEnumerator ChooseColumnAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                if (!(PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState)))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Only blocks with a modifier other than None can be picked; any other click re-arms
    /// selection.
    /// </summary>
    private static void ChooseModifiedGemAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || gc.block != null && gc.block.gemModifier != GemModifier.None)
        {
            GridCellSelected(gc, ChooseModifiedGemAndDestroy_SelectGridCellCallback, ChooseModifiedGemAndDestroy_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseModifiedGemAndDestroy_SelectGridCellCallback);
        }
    }

    private static void ChooseModifiedGemAndDestroy_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseModifiedGemAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Destroys each picked modified block as a one-cell match after the stamps, using the same
    /// pattern as ChooseGemsAndDestroy_ConfirmedCoroutine.
    /// </summary>
    private static IEnumerator ChooseModifiedGemAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null && !gc.block.isBeingDestroyed)
            {
                Singleton<WPGame>.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                Singleton<WPGame>.Instance.MatchList.Add(gemMatch);
                Singleton<BattleHudController>.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);
                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column pick. The whole column toggles on each click.
    /// </summary>
    private static void ChooseColumnAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseColumnAndDestroy_SelectGridCellCallback, ChooseColumnAndDestroy_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Column twin of ChooseRowAndDestroy_ConfirmedCallback. It converts the picked columns to
    /// indices and destroys them at once.
    /// </summary>
    private static void ChooseColumnAndDestroy_ConfirmedCallback()
    {
        List<PZGameGridCell> selectedColumns = Singleton<AbilityHelp>.Instance.SelectedColumns;
        int[] colIndices = new int[selectedColumns.Count];
        for (int i = 0; i < selectedColumns.Count; i++)
        {
            colIndices[i] = selectedColumns[i].gridColumn;
        }

        PZGameBoard.Instance.DestroyGemsInColumns(colIndices);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Accepts null to finish, or a block that can be owned, belongs to someone other than the
    /// owner, passes the stored modifier or colour test, and is not being destroyed.
    /// </summary>
    private static void StealGems_SelectGridCellCallback(PZGameGridCell gc)
    {
        int ownerPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue;

        if (gc == null || (gc.block != null &&	// Clicking on a empty cell selects all cells of a type to select
            gc.block.HasOwnership() &&	// Block can be owned
            gc.block.ownerPlayerIndex != ownerPlayerIndex &&	// Block is not owned by self
            ((gemModifier != GemModifier.None && gc.block.gemModifier == gemModifier) ||	// Modifier matches or type random
            (gemType == GemType.None || gc.block.gemType == gemType)) &&
            !gc.block.isBeingDestroyed)) // Not being destroyed
        {
            GridCellSelected(gc, StealGems_SelectGridCellCallback, StealGems_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, StealGems_SelectGridCellCallback);
        }
    }

    /// <summary>
    /// Starts the steal coroutine on WPGame.
    /// </summary>
    private static void StealGems_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(StealGems_ConfirmedCoroutine());
    }

    /// <summary>
    /// Tests each block again after the stamp yield, since the board can change while it waits, and
    /// gives ownership of each block that passes to the owner.
    /// </summary>
    private static IEnumerator StealGems_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        int ownerPlayerIndex = Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue;

        foreach (PZGameGridCell gc in selectedGridCells)
        {
            if (gc != null && gc.block != null && gc.block.HasOwnership() && gc.block.ownerPlayerIndex != ownerPlayerIndex &&
                ((gemModifier != GemModifier.None && gc.block.gemModifier == gemModifier) ||
                (gemType == GemType.None || gc.block.gemType == gemType)))
            {
                if (!gc.block.isBeingDestroyed)
                {
                    gc.block.SetGemOwner(ownerPlayerIndex);
                    Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
                    Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Trap and Countdown triggers return false, so those effects leave the puzzle state alone.
    /// Every other trigger type returns true.
    /// </summary>
    public static bool ShouldChangeGameState(ScriptTriggerType triggerType)
    {
        if (triggerType == ScriptTriggerType.Trap || triggerType == ScriptTriggerType.Countdown)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes area = true and the stored sizes, so a click selects a whole area, or clears the
    /// selection if the cell was already selected.
    /// </summary>
    private static void ChooseAreaAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndModify_SelectGridCellCallback, ChooseAreaAndModify_ConfirmedCallback, false, false, true, areaXSize, areaYSize);
    }

    private static void ChooseAreaAndModify_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseAreaAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Copies the area's cells, stamps them when the modifier is visible, and sets the modifier per
    /// cell, playing a match effect where SetGemModifier returns false.
    /// </summary>
    private static IEnumerator ChooseAreaAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                if (!(PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState)))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area pick for a destroy effect, using the stored sizes.
    /// </summary>
    private static void ChooseAreaAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndDestroy_SelectGridCellCallback, ChooseAreaAndDestroy_ConfirmedCallback, false, false, true, areaXSize, areaYSize);
    }

    private static void ChooseAreaAndDestroy_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseAreaAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Destroys each cell of the picked area as a one-cell match after the stamps, skipping blocks
    /// already being destroyed.
    /// </summary>
    private static IEnumerator ChooseAreaAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null && !gc.block.isBeingDestroyed)
            {
                Singleton<WPGame>.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                Singleton<WPGame>.Instance.MatchList.Add(gemMatch);
                Singleton<BattleHudController>.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);
                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area pick for a recolour, using the stored sizes.
    /// </summary>
    private static void ChooseAreaAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndSwapColor_SelectGridCellCallback, ChooseAreaAndSwapColor_ConfirmedCallback, false, false, true, areaXSize, areaYSize);
    }

    private static void ChooseAreaAndSwapColor_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseAreaAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Recolours every block in the picked area to gemType after the stamps, then drops blocks.
    /// </summary>
    private static IEnumerator ChooseAreaAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                gc.block.ChangeGemType(gemType);
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
                Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area pick for a shuffle, using the stored sizes.
    /// </summary>
    private static void ChooseAreaAndShuffle_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndShuffle_SelectGridCellCallback, ChooseAreaAndShuffle_ConfirmedCallback, false, false, true, areaXSize, areaYSize);
    }

    private static void ChooseAreaAndShuffle_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseAreaAndShuffle_ConfirmedCoroutine());
    }

    /// <summary>
    /// Shuffles the smallest rectangle that holds every picked cell with a block.
    /// </summary>
    private static IEnumerator ChooseAreaAndShuffle_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        // The −1 starting values mean that no cell has been seen yet; the first block sets all
        // four bounds.
        int minX = -1;
        int minY = -1;
        int maxX = -1;
        int maxY = -1;
        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);

                if (minX < 0 || gc.gridColumn < minX)
                {
                    minX = gc.gridColumn;
                }
                if (minY < 0 || gc.gridRow < minY)
                {
                    minY = gc.gridRow;
                }
                if (maxX < 0 || gc.gridColumn > maxX)
                {
                    maxX = gc.gridColumn;
                }
                if (maxY < 0 || gc.gridRow > maxY)
                {
                    maxY = gc.gridRow;
                }
            }
        }

        // Example: cells at columns 2 to 4 and rows 3 to 4 give a rectangle at (2, 3) sized 3 by
        // 2. If no picked cell held a block, minX stays −1 and no shuffle runs.
        if (minX >= 0 && minY >= 0 && maxX - minX >= 0 && maxY - minY >= 0)
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(PZGameBoard.Instance.ShuffleCoroutine(null, minX, minY, (maxX - minX) + 1, (maxY - minY) + 1, false, false, false));
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// DoBlockColorsMatch decides whether a block counts as gemType. A refused cell re-arms
    /// selection unchanged.
    /// </summary>
    private static void ChooseGemsByColorAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType)))
        {
            GridCellSelected(gc, ChooseGemsByColorAndDestroy_SelectGridCellCallback, ChooseGemsByColorAndDestroy_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndDestroy_SelectGridCellCallback);
        }
    }

    private static void ChooseGemsByColorAndDestroy_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsByColorAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Destroys each picked block of the colour as a one-cell match after the stamps.
    /// </summary>
    private static IEnumerator ChooseGemsByColorAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gridCell = selectedGridCells[i];

            if (gridCell != null && gridCell.block != null && !gridCell.block.isBeingDestroyed)
            {
                Singleton<WPGame>.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gridCell);
                Singleton<WPGame>.Instance.MatchList.Add(gemMatch);
                Singleton<BattleHudController>.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);
                PZGame.Instance.DestroyBlock(gridCell.block, gemMatch, null, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Reshuffles once the board is empty and all destruction has finished, the same as
    /// ChooseGemsAndDestroy_UpdateCallback.
    /// </summary>
    private static void ChooseGemsByColorAndDestroy_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks())
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Uses the same colour test as the destroy variant, through DoBlockColorsMatch.
    /// </summary>
    private static void ChooseGemsByColorAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType)))
        {
           GridCellSelected(gc, ChooseGemsByColorAndModify_SelectGridCellCallback, ChooseGemsByColorAndModify_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndModify_SelectGridCellCallback);
        }
    }

    private static void ChooseGemsByColorAndModify_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsByColorAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps only when the modifier is visible to the owner, then sets the modifier on each picked
    /// block, with no pause between cells.
    /// </summary>
    private static IEnumerator ChooseGemsByColorAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
        {
            yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));
        }

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                if (!PZGameBoard.Instance.SetGemModifier(Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState))
                {
                    if (GemModifierDataManager.IsGemModifierVisible(gemModifier, Singleton<WPGame>.Instance.currentAbilityOwner.Type.IntValue))
                    {
                        Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Reshuffles once the board is empty and all destruction has finished.
    /// </summary>
    private static void ChooseGemsByColorAndModify_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks())
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Accepts only blocks that DoBlockColorsMatch counts as gemType, the colour being replaced.
    /// </summary>
    private static void ChooseGemsByColorAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType)))
        {
            GridCellSelected(gc, ChooseGemsByColorAndSwapColor_SelectGridCellCallback, ChooseGemsByColorAndSwapColor_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndSwapColor_SelectGridCellCallback);
        }
    }

    private static void ChooseGemsByColorAndSwapColor_ConfirmedCallback()
    {
        Singleton<WPGame>.Instance.StartCoroutine(ChooseGemsByColorAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Recolours to gemType2, not gemType; gemType was only the selection filter.
    /// </summary>
    private static IEnumerator ChooseGemsByColorAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(Singleton<AbilityHelp>.Instance.SelectedGridCells);

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        yield return Singleton<BattleHudAbilityEffectsController>.Instance.StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(selectedGridCells));

        for (int i = 0; i < selectedGridCells.Count; i++)
        {
            PZGameGridCell gc = selectedGridCells[i];
            if (gc != null && gc.block != null)
            {
                gc.block.ChangeGemType(gemType2);
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(gc.block);
                Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Reshuffles once the board is empty and all destruction has finished.
    /// </summary>
    private static void ChooseGemsByColorAndSwapColor_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks())
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Row pick for a shuffle. The whole row toggles on each click.
    /// </summary>
    private static void ChooseShuffleRow_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseShuffleRow_SelectGridCellCallback, ChooseShuffleRow_ConfirmedCallback, true);
    }

    /// <summary>
    /// Collects the picked row indices and their cells that hold blocks, hides a human's help, and
    /// passes both to ShuffleRowsCoroutine.
    /// </summary>
    private static void ChooseShuffleRow_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> rows = Singleton<AbilityHelp>.Instance.SelectedRows;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();
        for (int i = 0; i < rows.Count; i++)
        {
            int row = rows[i].gridRow;
            selectedRows.Add(row);
            for (int m = 0; m < board.gridWidth; m++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(m, row);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        Singleton<WPGame>.Instance.StartCoroutine(ShuffleRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Column pick for a shuffle. The whole column toggles on each click.
    /// </summary>
    private static void ChooseShuffleColumn_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseShuffleColumn_SelectGridCellCallback, ChooseShuffleColumn_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Collects the picked column indices and their cells that hold blocks, hides a human's help,
    /// and passes both to ShuffleColumnsCoroutine.
    /// </summary>
    private static void ChooseShuffleColumn_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> cols = Singleton<AbilityHelp>.Instance.SelectedColumns;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();

        List<int> selectedColumns = new List<int>();
        for (int i = 0; i < cols.Count; i++)
        {
            int col = cols[i].gridColumn;
            selectedColumns.Add(col);

            for (int m = 0; m < board.gridHeight; m++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col, m);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        Singleton<WPGame>.Instance.StartCoroutine(ShuffleColumnsCoroutine(selectedGridCells, selectedColumns));
    }

    /// <summary>
    /// Row pick for a swap. The whole row toggles on each click.
    /// </summary>
    private static void ChooseSwapRow_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseSwapRow_SelectGridCellCallback, ChooseSwapRow_ConfirmedCallback, true);
    }

    /// <summary>
    /// Rows are swapped in the order AbilityHelp holds them, so that order decides how the contents
    /// rotate.
    /// </summary>
    private static void ChooseSwapRow_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> rows = Singleton<AbilityHelp>.Instance.SelectedRows;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();
        for (int i = 0; i < rows.Count; i++)
        {
            int row = rows[i].gridRow;
            selectedRows.Add(row);
            for (int m = 0; m < board.gridWidth; m++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(m, row);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        Singleton<WPGame>.Instance.StartCoroutine(SwapRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Column pick for a swap. The whole column toggles on each click.
    /// </summary>
    private static void ChooseSwapColumn_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseSwapColumn_SelectGridCellCallback, ChooseSwapColumn_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Collects the picked columns in AbilityHelp's order, which decides how SwapColumnsCoroutine
    /// rotates their contents, and hides a human's help first.
    /// </summary>
    private static void ChooseSwapColumn_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> cols = Singleton<AbilityHelp>.Instance.SelectedColumns;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();

        List<int> selectedColumns = new List<int>();
        for (int i = 0; i < cols.Count; i++)
        {
            int col = cols[i].gridColumn;
            selectedColumns.Add(col);

            for (int m = 0; m < board.gridHeight; m++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col, m);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (Singleton<WPGame>.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            Singleton<BattleHudController>.Instance.HideAbilityHelp();
        }

        Singleton<WPGame>.Instance.StartCoroutine(SwapColumnsCoroutine(selectedGridCells, selectedColumns));
    }
}
