using System.Collections.Generic;
using System.IO;

/// <summary>
/// The tutorial states in file order, grouped into blocks (runs of states that play one after the
/// other). Keeps which blocks the player has completed and saves them as "TutorialsDone".
/// </summary>
public class TutorialDataManager : DataManager<TutorialDataManager, TutorialState>
{
    /// <summary>
    /// A block of tutorial states, started at its first state.
    /// </summary>
    public class TutorialBlock
    {
        public string ID { get; private set; }

        /// <summary>
        /// ID of the block's first state.
        /// </summary>
        public string StartState { get; private set; }
        public bool Completed { get; set; }

        /// <summary>
        /// Position of the block in load order.
        /// </summary>
        public int Order { get; private set; }

        public TutorialBlock(string id, string startState, int order)
        {
            ID = id;
            StartState = startState;
            Order = order;
        }
    }

    public const string SAVE_KEY = "TutorialsDone";

    private Dictionary<string, TutorialBlock> mBlocks = new Dictionary<string, TutorialBlock>();
    private List<TutorialBlock> mBlockList = new List<TutorialBlock>();

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Tutorial.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        // States carry their block over from earlier rows, so loading starts afresh.
        TutorialState.ResetLoadingStates();
        mBlocks.Clear();
        mBlockList.Clear();
        base.ParseRows(jlist);
    }

    public override void Unload()
    {
        base.Unload();
        mBlocks.Clear();
        mBlockList.Clear();
    }

    /// <summary>
    /// Registers the block of a state that names one; true when the block is new (the state is
    /// its first).
    /// </summary>
    public bool AddBlock(TutorialState state)
    {
        if (state == null || string.IsNullOrEmpty(state.Block) || mBlocks.ContainsKey(state.Block))
        {
            return false;
        }
        TutorialBlock block = new TutorialBlock(state.Block, state.ID, mBlockList.Count);
        mBlocks.Add(block.ID, block);
        mBlockList.Add(block);
        return true;
    }

    public TutorialBlock GetBlock(string blockId)
    {
        TutorialBlock block;
        if (blockId != null && mBlocks.TryGetValue(blockId, out block))
        {
            return block;
        }
        return null;
    }

    private void SetBlockCompletion(TutorialBlock block, bool completed)
    {
        block.Completed = completed;
        foreach (TutorialState state in DatabaseArray)
        {
            if (state.Block == block.ID)
            {
                if (completed)
                {
                    state.Completed = true;
                }
                else
                {
                    state.ClearState();
                }
            }
        }
    }

    /// <summary>
    /// Makes the block and its states playable again.
    /// </summary>
    public void ResetBlockCompletion(TutorialBlock block)
    {
        if (block != null)
        {
            SetBlockCompletion(block, false);
        }
    }

    /// <summary>
    /// Makes every block playable again (a new player).
    /// </summary>
    public void ResetBlockCompletion()
    {
        foreach (TutorialBlock block in mBlockList)
        {
            SetBlockCompletion(block, false);
        }
    }

    public void ForceCompleteBlock(string blockId)
    {
        TutorialBlock block = GetBlock(blockId);
        if (block != null)
        {
            SetBlockCompletion(block, true);
        }
    }

    public void DebugCompleteAllBlocksExcept(List<string> exceptions)
    {
        foreach (TutorialBlock block in mBlockList)
        {
            if (exceptions == null || !exceptions.Contains(block.ID))
            {
                SetBlockCompletion(block, true);
            }
        }
    }

    /// <summary>
    /// Completes every block, or with ftueOnly the first-time blocks: those up to the last FTUE
    /// block (MiscParams.FtueLastBlocks) in load order.
    /// </summary>
    public void DebugCompleteAllTutorials(bool ftueOnly)
    {
        int lastOrder = mBlockList.Count - 1;
        if (ftueOnly)
        {
            lastOrder = -1;
            if (MiscParams.FtueLastBlocks != null)
            {
                foreach (string id in MiscParams.FtueLastBlocks)
                {
                    TutorialBlock last = GetBlock(id);
                    if (last != null && last.Order > lastOrder)
                    {
                        lastOrder = last.Order;
                    }
                }
            }
        }
        foreach (TutorialBlock block in mBlockList)
        {
            if (block.Order <= lastOrder)
            {
                SetBlockCompletion(block, true);
            }
        }
    }

    /// <summary>
    /// Saves the IDs of the completed blocks under "TutorialsDone".
    /// </summary>
    public void SaveTutorialBlockToDict(Dictionary<string, object> dict)
    {
        List<string> done = new List<string>();
        foreach (TutorialBlock block in mBlockList)
        {
            if (block.Completed)
            {
                done.Add(block.ID);
            }
        }
        dict[SAVE_KEY] = done.ToArray();
    }

    /// <summary>
    /// Restores the completed blocks from their saved IDs; every other block becomes playable.
    /// Unknown IDs are ignored.
    /// </summary>
    public void Deserialize(object[] done)
    {
        HashSet<string> ids = new HashSet<string>();
        if (done != null)
        {
            foreach (object id in done)
            {
                if (id != null)
                {
                    ids.Add(id.ToString());
                }
            }
        }
        foreach (TutorialBlock block in mBlockList)
        {
            SetBlockCompletion(block, ids.Contains(block.ID));
        }
    }
}
