/*
 * Loads crafting recipes and parses each one's output and input item lists from comma-separated
 * strings. Every recipe is indexed under each of its output currency IDs. The manager reports
 * whether an ID has any recipe, returns the first recipe for it, and checks whether the player's
 * currency covers the inputs of any recipe. It also sends a craft request to the server and blocks
 * the UI until an inventory update message arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using JsonFx.Json;

using System;

public class RecipeData : LoadableData
{
    public static char[] arg_separator = new char[] { ',' };
    public static char[] param_separator = new char[] { ':' };


    public ItemDataStrings[] Output { get; private set; }
    public ItemDataStrings[] Input { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID");
        string _data = TFUtils.LoadString(dict, "out");
        Output = ParseRecipeItem(_data);
        _data = TFUtils.LoadString(dict, "in");
        Input = ParseRecipeItem(_data);

        // Registration happens during Populate, so the index fills while loading, and it needs
        // Output to be parsed first.
        RecipeDataManager.Instance.RegisterToDict(this);
    }

    /// <summary>
    /// converts a string into arguments of item datas
    /// </summary>
    /// <param name="_data">string "red_heart:1,blue_star:2,3"</param>
    ItemDataStrings[] ParseRecipeItem(string _data)
    {
        List<ItemDataStrings> _outlist = new List<ItemDataStrings>();
        if (!string.IsNullOrEmpty(_data))
        {
            // "a:1, b:2,," splits into "a:1", " b:2", "" and ""; after trimming, the empty pieces
            // are skipped, which leaves two items.
            var args = _data.Split(arg_separator);
            foreach (var arg in args)
            {
                var _temp_str = arg.Trim();
                if (!string.IsNullOrEmpty(_temp_str))
                    _outlist.Add(new ItemDataStrings(this, _temp_str));
            }
        }

        return _outlist.ToArray();
    }
}

public class RecipeDataManager : DataManager<RecipeDataManager, RecipeData>
{

    //Store all recipes that can be used to create ID
    //for example, if ID is Gold Tropy, use Gold Heart => Gold Trophy
    Dictionary<string, List<RecipeData>> RecipeDB;

    public RecipeDataManager()
    {
        AddDependency(CurrencyDataManager.Instance);
        RecipeDB = new Dictionary<string, List<RecipeData>>();
    }


    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_Recipes.json");
    }

    public void RegisterToDict(RecipeData _data)
    {
        for (int i = 0; i < _data.Output.Length; i++)
        {
            if (!RecipeDB.ContainsKey(_data.Output[i].CurrencyID))
                RecipeDB[_data.Output[i].CurrencyID] = new List<RecipeData>();

            RecipeDB[_data.Output[i].CurrencyID].Add(_data);
        }
    }

    public bool CanCraft(string _id)
    {
        return RecipeDB.ContainsKey(_id);
    }

    public RecipeData GetRecipe(string _id)
    {
        if (!CanCraft(_id))
            return null;

        // Returns the first recipe registered for this output.
        return RecipeDB[_id][0];
    }

    public bool CanCraftNow(string _id)
    {
        if (!RecipeDB.ContainsKey(_id))
            return false;

        foreach (var data in RecipeDB[_id])
        {
            //array assures order, so do a for loop
            bool curStatus = true;
            // The loop stops at the first shortfall; an input whose currency has no data also
            // fails the recipe.
            for (int i = 0; i < data.Input.Length && curStatus != false; i++)
            {
                var tdata = CurrencyDataManager.Instance.GetData(data.Input[i].CurrencyID);
                if (tdata == null)
                    curStatus = false;

                if (tdata != null && PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(tdata.ID) < data.Input[i].CurrencyAmount)
                    curStatus = false;
            }

            // One recipe the player can afford is enough.
            if (curStatus)
                return true;
        }

        return false;
    }

    public static void CurrencyCraft(string _recipe_id, ICMultiplayer.OnShouldUnblockUI unblockUiCallback = null, MessageCallback callback = null)
    {
        var serverOp = Multiplayer.Multiplayer.CurrencyCraft(SessionManager.Instance.theSession, _recipe_id, callback);
        // The block is set up before Execute, so the UI is already waiting before any reply can
        // arrive.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.INVENTORY_UPDATE_PARTIAL, unblockUiCallback, serverOp);
        serverOp.Execute();
    }
}
