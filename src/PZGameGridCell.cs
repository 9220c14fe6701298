/*
 * Represents one board cell. It forwards Unity pointer and drag events, with the pointer id, to
 * the PZGame singleton. It relays selection, hold, hint, highlight, fade, flip and shake requests
 * to the block it holds, and ignores them when the cell is empty. It also keeps a counter that is
 * lowered by block destructions and reports the cell to the board when it reaches zero. A
 * name-keyed map of gem damage indicators is pruned of destroyed entries when new ones are added.
 * pzgame is read once in Awake, so if PZGame was absent then, every input handler does nothing.
 */
using MisaFen;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PZGameGridCell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int gridRow { get; set; }
    public int gridColumn { get; set; }
    public PZGameBlock block { get; set; }
    public PZGameBoard board { get; set; }
    public bool isDestroyed { get; set; }
    public int CurrCounter { get { return currCounter; } }
    public bool Highlighted { get; set; }
    public bool Faded { get; set; }

    private PZGame pzgame;
    private int currCounter;
    private float elapsed;
    private GameObject highlightObj;
    private float gemDamageIndicatorsUpdateTime;

    private void Awake()
    {
        pzgame = PZGame.Instance;
        board = PZGameBoard.Instance;
        currCounter = 0;
    }

    private void Start()
    {
        Unselect();
    }

    /// <summary>
    /// Overload for callers without a PointerEventData, reported with pointer id -1.
    /// </summary>
    public void OnPointerDown()
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, true, -1);
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, true, data.pointerId);
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, false, data.pointerId);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellClick(this, data.pointerId);
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellDrag(this, data.pointerId);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            PZGameGridCell overGridCell = null;
            // When the pointer is over a block that belongs to a cell, both the source and target
            // cells are reported; otherwise the plain drag callback is sent.
            PZGameBlock overBlock = PZGame.FindInParents<PZGameBlock>(data.pointerCurrentRaycast.gameObject);
            if (overBlock != null)
            {
                overGridCell = overBlock.gridCell;
            }

            if (overGridCell != null)
            {
                pzgame.OnGridCellDragOver(this, overGridCell, data.pointerId);
            }
            else
            {
                pzgame.OnGridCellDrag(this, data.pointerId);
            }
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellDragEnd(this, data.pointerId);
        }
    }

    public void Select(int matchCount = 0)
    {
        if (block != null)
        {
            block.Select(matchCount);
        }
    }

    public void Unselect(int matchCount = 0)
    {
        if (block != null)
        {
            block.Unselect(matchCount);
        }
    }

    public void SetHeld(bool held)
    {
        if (block != null)
        {
            block.SetHeld(held);
        }
    }

    public void ShowHint()
    {
        if (block != null)
        {
            block.ShowHint();
        }
    }

    public virtual void Update()
    {
    }

    public void OnBlockDestroyed(PZGameBlock block, PZGameBlock.DestroyType destroyType, bool silent)
    {
        // Only non-silent destructions with a block lower the counter, and only while it is above
        // zero, so it never goes negative. For example, at 2, the second such destruction marks
        // the cell destroyed and notifies the board. If board is null at that moment, the counter
        // still reaches 0, but nothing is reported.
        if (currCounter > 0 && block != null && !silent)
        {
            currCounter--;

            if (currCounter == 0 && board != null)
            {
                isDestroyed = true;

                board.OnTileDestroyed(this);
            }
        }
    }

    public void OnBeginTurn()
    {
        if (block != null)
        {
            block.OnBeginTurn();
        }
    }

    public void SetHighlighted(bool b)
    {
        // The flag is stored before the block is asked to recolor.
        Highlighted = b;
        if (block != null)
        {
            block.UpdateSpriteColor();
        }
    }

    public void SetFaded(bool b)
    {
        Faded = b;
        if (block != null)
        {
            block.UpdateSpriteColor();
        }
    }

    public Bounds GetBounds()
    {
        Bounds bounds = PZGame.GetRendererBoundsRecursive(this.transform);
        return bounds;
    }

    /// <summary>
    /// Is a swappable gem.
    /// </summary>
    /// <param name="playerIndex">Player index. Will use current player if left empty. Can use -1 to force immobile check.</param>
    /// <returns>True if it is a type of gem that be moved by a player.</returns>
    public bool CanBeSwapped(int playerIndex = -1)
    {
        // Any negative index, including the default -1, is replaced by the current player's type
        // value from WPGame.
        if (playerIndex < 0)
            playerIndex = Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue;

        if (block == null)
        {
            return false;
        }
        else
        {
            // An empty cell is never swappable. Otherwise only the Immobile modifier for that
            // player blocks a swap.
            if (block.GetGemModifier(playerIndex) == GemModifier.Immobile) { return false; }
            else return true;
        }
    }

    public void FlipGem(int playerIndex)
    {
        if (block != null)
        {
            block.FlipGem(playerIndex);
        }
    }

    public bool IsFlippingGem()
    {
        return block != null && block.IsFlippingGem();
    }

    public void CancelFlipGem()
    {
        if (block != null)
        {
            block.CancelFlipGem();
        }
    }

    public void AddGemDamageIndicator(GemDamageIndicator indicator)
    {
        const float UPDATE_INTERVAL = 5f;
        // Pruning runs at most once per five seconds of game time and only on an add. The
        // timestamp starts at 0, so adds at t=3 and t=9 skip it, while adds at t=6 and t=11.5
        // prune.
        if (Time.time - gemDamageIndicatorsUpdateTime > UPDATE_INTERVAL)
        {
            UpdateGemDamageIndicators();
            gemDamageIndicatorsUpdateTime = Time.time;
        }

        if (indicator != null)
        {
            // Indicators are keyed by GameObject name, so a second one with the same name replaces
            // the first.
            gemDamageIndicators[indicator.gameObject.name] = indicator;
        }
    }

    public GemDamageIndicator FindGemDamageIndicator(string name)
    {
        if (gemDamageIndicators.ContainsKey(name))
        {
            return gemDamageIndicators[name];
        }
        else
        {
            return null;
        }
    }

    private void UpdateGemDamageIndicators()
    {
        // Keys are collected first because removing from the dictionary while enumerating its Keys
        // throws. Destroyed Unity objects compare equal to null, so they are caught here.
        var removedIndicators = new System.Collections.Generic.List<string>();

        foreach (string key in gemDamageIndicators.Keys)
        {
            GemDamageIndicator indicator = gemDamageIndicators[key];
            if (indicator == null)
            {
                removedIndicators.Add(key);
            }
        }

        foreach (string key in removedIndicators)
        {
            gemDamageIndicators.Remove(key);
        }
    }

    private System.Collections.Generic.Dictionary<string, GemDamageIndicator> gemDamageIndicators = new System.Collections.Generic.Dictionary<string, GemDamageIndicator>();

    public void Shake()
    {
        if (block != null)
        {
            block.Shake();
        }
    }
}
