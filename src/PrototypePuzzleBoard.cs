/*
 * Holds a 7-by-7 prototype gem board as seven row lists of PrototypeGemTile and picks random
 * three-tile lines from it. Init runs once, either called directly or through the ShouldInitialize
 * debug flag in Update. It maps the grid's child tiles to rows and columns and renames them.
 * GetFakeMatch then picks a cell, at random or among tiles of a forced gem type, and
 * GetNeighborGems returns that cell with its two neighbors along a row or column.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using MisaFen;

public class PrototypePuzzleBoard : Singleton<PrototypePuzzleBoard> {

    public UnityEngine.UI.GridLayoutGroup PuzzleGrid;
    /// <summary>
    /// Indexed [row][col]. The lists are null until Init creates them, so GetFakeMatch and
    /// GetNeighborGems need Init to have run.
    /// </summary>
    public List<PrototypeGemTile>[] GemBoardObjects = new List<PrototypeGemTile>[7];

    // Debug
    public bool ShouldInitialize;
    public bool IsInitialized;

    void Update()
    {
        // Once IsInitialized is true, setting ShouldInitialize again does not call Init.
        if(ShouldInitialize && !IsInitialized)
        {
            Init();
            ShouldInitialize = false;
        }
    }

    public void Init()
    {
        if (IsInitialized)
            return;

        for (int i = 0; i < GemBoardObjects.Length; i++ )
        {
            GemBoardObjects[i] = new List<PrototypeGemTile>();
        }

        int kount = 0;
        var allTiles = PuzzleGrid.GetComponentsInChildren<PrototypeGemTile>();

        for (int i = 0; i < allTiles.Length; i++)
        {
            // Tiles fill the board row by row: i = 10 gives row 1, column 3, and that tile is
            // renamed Gem_R1C3.
            int row =  i / 7;
            int col =  i % 7;

            // Tiles are matched by the number at the end of their name rather than by child order;
            // the leading space keeps " 1" from matching a name ending in " 11".
            var gemTile = allTiles.Find((PrototypeGemTile m) => { return m.name.EndsWith(" " + i.ToString()); });

            GemBoardObjects[row].Add(gemTile);
            gemTile.name = "Gem_R" + row.ToString() + "C" + col.ToString();
            gemTile.row = row;
            gemTile.col = col;

            kount++;
        }

        IsInitialized = true;
    }

    public List<PrototypeGemTile> GetFakeMatch(ProtoGemEnum forceGemType = ProtoGemEnum.None)
    {
        int randRow = UnityEngine.Random.Range(0, GemBoardObjects.Length);
        int randCol = UnityEngine.Random.Range(0, GemBoardObjects[0].Count);

        List<PrototypeGemTile> possibleMatch = new List<PrototypeGemTile>();

        int gemAmt = 0;

        //Forcing GemType logic
        if (forceGemType != ProtoGemEnum.None)
        {
            for (int i = 0; i < GemBoardObjects.Length; i++)
            {
                var foundGems = GemBoardObjects[i].FindAll((PrototypeGemTile m) => { return m.GemType == forceGemType; });
                gemAmt += foundGems.Count;

                foreach (PrototypeGemTile foundGem in foundGems)
                {
                    // Corner cells are skipped because GetNeighborGems can fit neither a
                    // horizontal nor a vertical triple there.
                    if ((foundGem.row == 0 && foundGem.col == 0) || (foundGem.row == 0 && foundGem.col == 6) ||
                        (foundGem.row == 6 && foundGem.col == 0) || foundGem.row == 6 && foundGem.col == 6)
                        continue;

                    possibleMatch.Add(foundGem);
                }
            }
            int newGemIndex = UnityEngine.Random.Range(0, possibleMatch.Count);

            return GetNeighborGems(possibleMatch[newGemIndex].row, possibleMatch[newGemIndex].col);
        }


        while (true)
        {
            // Draws again until the cell is not a corner; every other cell, including the rest of
            // the edges, has a triple that fits on the board.
            if ((randRow == 0 && randCol == 0) || (randRow == 0 && randCol == 6) ||
                (randRow == 6 && randCol == 0) || randRow == 6 && randCol == 6)
            {
                randRow = UnityEngine.Random.Range(0, GemBoardObjects.Length);
                randCol = UnityEngine.Random.Range(0, GemBoardObjects[0].Count);
            }

            else
            {
                break;
            }
        }
        return GetNeighborGems(randRow, randCol);
    }

    public List<PrototypeGemTile> GetNeighborGems(int row, int col)
    {
        bool upDown = true;
        // Edge columns 0 and 6 get a vertical triple and all other columns a horizontal one, with
        // the chosen cell as the middle element. At (0, 6) the vertical triple would need row -1,
        // which is why callers exclude corners.
        if (col == 0 || col == 6)
            upDown = false;

        List<PrototypeGemTile> neighbors = new List<PrototypeGemTile>();
        if (upDown)
        {
            neighbors.Add(GemBoardObjects[row][col-1]);
            neighbors.Add(GemBoardObjects[row][col]);
            neighbors.Add(GemBoardObjects[row][col+1]);
        }
        else
        {
            neighbors.Add(GemBoardObjects[row - 1][col]);
            neighbors.Add(GemBoardObjects[row][col]);
            neighbors.Add(GemBoardObjects[row + 1][col]);
        }
        return neighbors;
    }
}
