/*
 * Holds the data behind one move entry in a scrolling list: the wrestler, the ability, the lock
 * state and an unlock level. Handlers join through a lock-free event and run on OnClick, which
 * passes the cell itself, so one handler can serve every cell.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using MisaFen;

public class MoveTileCell : MultiViewScrollerData
{
    public WrestlerItem wrestler;
    public AbilityItem ability;
    public bool unlocked = true;
    public bool showMaxLevel;
    public int ability_unlock_level = 5;

    public delegate void OnClickCallback(MoveTileCell cell);
    private OnClickCallback onClickCallback;
    public event OnClickCallback onClick
    {
        add
        {
            // Retries until no other thread replaced the delegate between the read and the
            // exchange, so a concurrent subscription is not lost.
            OnClickCallback tmp, cmp = onClickCallback;
            do
            {
                tmp = cmp;
                cmp = System.Threading.Interlocked.CompareExchange(ref onClickCallback, tmp + value, tmp);
            }
            while (tmp != cmp);
        }
        remove
        {
            OnClickCallback tmp, cmp = onClickCallback;
            do
            {
                tmp = cmp;
                cmp = System.Threading.Interlocked.CompareExchange(ref onClickCallback, tmp - value, tmp);
            }
            while (tmp != cmp);
        }
    }
    public void OnClick()
    {
        if (onClickCallback != null)
            onClickCallback(this);
    }

    public MoveTileCell ShallowCopy()
    {
        // The copy shares the same wrestler, ability and handler references as this cell.
        return (MoveTileCell)this.MemberwiseClone();
    }

    public override string GetPrefabName()
    {
        return "frontEnd_tile_move";
    }
}
