/*
 * Scroller data item that carries one ConsumableData to the cell that displays it.
 */
using UnityEngine;

public class ConsumableTileCell : ScrollerDataBase
{
    public ConsumableData Data;
    public ConsumableTileCell(ConsumableData data)
    {
        Data = data;
    }
}
