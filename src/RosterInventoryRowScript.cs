/*
 * Fills one roster row from a RosterInventoryRow. For each tile parent it shows either a category
 * header tile (slot 0, when bHeaderIcon is set) or a wrestler tile filled by the row's populate
 * callback. Tiles are created on first use and kept in WrestlerTiles and CategoryTile. Later
 * Populate calls on the same row therefore only toggle and refill existing tiles.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class RosterInventoryRowScript : MonoBehaviour
{
    public GameObject[] tileParents;
    public GameObject wrestlerTilePrefab;
    public GameObject categoryTilePrefab;

    WrestlerTileScript[] WrestlerTiles;
    RosterInventoryCategoryTileScript CategoryTile = null;
    public RosterInventoryRow cell;

    public void Populate(RosterInventoryRow _cell)
    {        
        if (_cell != null)
        {
            cell = _cell;
            
            // The array is sized only on the first call, from populate.Length. The loop indexes
            // it, populate and Wrestlers by tileParents index, so each of them needs at least
            // tileParents.Length entries.
            if (WrestlerTiles == null)
            {
                WrestlerTiles = new WrestlerTileScript[_cell.populate.Length];
            }

            //Hide category tile
            if (CategoryTile != null)
            {
                // Hidden up front so a reused row without a header icon stops showing it; it is
                // reactivated below only when bHeaderIcon is set.
                CategoryTile.gameObject.SetActive(false);
            }
         
            //Populate, only shows used tiles
            for (int i = 0; i < tileParents.Length; i++)
            {
                // Header icon in the first slot
                if (_cell.bHeaderIcon == true && i == 0)
                {
                    if (CategoryTile == null)
                    {
                        GameObject work = tileParents[i].InstantiateAsChild(categoryTilePrefab);
                        if (work != null)
                        {
                            CategoryTile = work.GetComponent<RosterInventoryCategoryTileScript>();
                        }
                    }

                    if (CategoryTile != null)                        
                    {
                        CategoryTile.gameObject.SetActive(true);
                        //Set description
                        CategoryTile.Desc = LORNETIALocalization.Get(_cell.HeaderDescription);
                        CategoryTile.icon.sprite = (Sprite)LORNETIAResourceManager.Instance.LoadResource(_cell.strHeaderTexture, typeof(Sprite));
                        CategoryTile.tooltipID = cell.tooltipID;
                    }

                    // Slot 0 may still hold a wrestler tile from an earlier populate without a
                    // header, so it is hidden to leave only the category tile.
                    if (WrestlerTiles[i] != null)
                    {
                        WrestlerTiles[i].gameObject.SetActive(false);
                    }
                }
                else
                {

                    if (WrestlerTiles[i] == null)
                    {
                        GameObject work = tileParents[i].InstantiateAsChild(wrestlerTilePrefab);

                        if (work != null)
                        {
                            WrestlerTiles[i] = work.GetComponent<WrestlerTileScript>();
                        }
                    }

                    //Populate
                    if (WrestlerTiles[i] != null && _cell.populate[i] != null)
                    {
                        WrestlerTiles[i].gameObject.SetActive(true);
                        // The parent is reactivated as well, since an earlier populate may have
                        // hidden it.
                        tileParents[i].SetActive(true);
                        _cell.populate[i](WrestlerTiles[i], _cell.Wrestlers[i]);
                    }
                    else if (tileParents[i] != null)
                    {
                        tileParents[i].SetActive(false);
                    }
                }
            }
        }
    }
}
