/*
 * Holds the board state without any Unity objects. CellData stores one cell's coordinates,
 * affiliation, building type and blessing block. GridData owns the 2D array of cells and the zone
 * lists for both sides, which hold references to those same array cells. The invasion methods
 * change a cell's affiliation and move it between the zone lists. The Update methods rebuild each
 * side's frontier from the 4-way neighbours of its zone. Temple blessings turn cells Player and
 * block enemy invasion of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CellData
{
    public int x;
    public int y;

    public Affil affil;
    public BuildType buildtype;

    /// <summary>
    /// Set only by blessing. GetNeighboursForInvasion excludes blocked cells for the enemy but not
    /// for the player.
    /// </summary>
    public bool isBlocked;

    public CellData(int x, int y)
    {
        this.x = x;
        this.y = y;

        affil = Affil.None;
        buildtype = BuildType.None;
    }

    public bool HasEnemyBuilding(Affil af)
    {
        // A building on a cell with no affiliation also counts, because None differs from any side
        // passed in.
        return buildtype != BuildType.None && buildtype != BuildType.Farm && affil != af;
    }
}

public class GridData
{
    public int Width;
    public int Height;
    public CellData[,] cells { get; private set; }
    public List<CellData> playerZone = new List<CellData>();
    public List<CellData> playerInvasionZone = new List<CellData>();
    public List<CellData> enemyZone = new List<CellData>();
    public List<CellData> enemyInvasionZone = new List<CellData>();

    
    /// <summary>
    /// The reset must come first, so that cells no longer next to a temple lose their block. Their
    /// Player affiliation is not reset.
    /// </summary>
    public void UpdateBless()
    {
        // 1. Prima reset dei blocchi
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                if (cells[x, y] != null && cells[x, y].isBlocked)
                {
                    cells[x, y].isBlocked = false;
                }
            }
        }
        // 2. Poi applica le benedizioni dai templi
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                if (cells[x, y] != null && cells[x, y].buildtype == BuildType.Temple)
                {
                    BlessAround(cells[x, y]);
                }
            }
        }
    }

    /// <summary>
    /// Covers the temple cell and all 8 surrounding cells, diagonals included, unlike the 4-way
    /// GetNeighbours. Entries are added to playerZone without checking whether they are already
    /// there.
    /// </summary>
    private void BlessAround(CellData cell)
    {
        if (cell != null)
        {
            cell.isBlocked = true;
            cell.affil = Affil.Player;

            playerZone.Add(cell);
        }


        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                Debug.Log(dx);
                if (dx == 0 && dy == 0) continue;

                int nx = cell.x + dx;
                int ny = cell.y + dy;

                // A temple at (0,0) blesses only 3 neighbours, because the other 5 fall outside
                // the grid.
                if (IsInside(nx, ny))
                {
                    Debug.Log(cells[nx, ny]);
                    var neighbor = cells[nx, ny];
                    if (neighbor != null)
                    {
                        neighbor.isBlocked = true;
                        neighbor.affil = Affil.Player;
                        playerZone.Add(neighbor);
                    }
                }
            }
        }
    }
    
    public GridData(int width, int height)
    {
        Width = width;
        Height = height;
        cells = new CellData[width, height];

        // Every cell is created here, so lookups inside the bounds return a non-null CellData.
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                cells[x, y] = new CellData(x, y);
    }

    public void UpdateEnemyInvasion()
    {
        enemyInvasionZone.Clear();

        // Scans every cell and tests membership in enemyZone, so the order of frontier entries
        // follows the array's x-then-y order.
        foreach (var cell in cells)
        {
            if (enemyZone.Contains(cell))
            {
                foreach (var neighbor in GetNeighboursForInvasion(cell, Affil.Enemy))
                {
                    if (!enemyInvasionZone.Contains(neighbor))
                    {
                        enemyInvasionZone.Add(neighbor);
                    }
                }
            }
        }
    }


    public void EnemyInvasion(CellData cell)
    {
        SetCellAffil(cell.x, cell.y, Affil.Enemy);

        AddToEnemyZone(cell.x, cell.y);

        // Re-fetches the array instance, so removal matches by reference even if a copy with the
        // same coordinates was passed. Every copy goes, since blessing can list a cell twice.
        cell = GetCell(cell.x, cell.y);

        playerZone.RemoveAll(c => c == cell);
    }

    public void AddToEnemyZone(int x, int y)
    {
        enemyZone.Add(GetCell(x, y));
    }

    /// <summary>
    /// This mirrors EnemyInvasion. It re-fetches the array cell and removes every copy of it from
    /// enemyZone by reference.
    /// </summary>
    public void PlayerInvasion(CellData cell)
    {
        SetCellAffil(cell.x, cell.y, Affil.Player);

        AddToPlayerZone(cell.x, cell.y);

        cell = GetCell(cell.x, cell.y);

        enemyZone.RemoveAll(c => c == cell);
    }
    
    public void UpdatePlayerInvasion()
    {
        playerInvasionZone.Clear();

        foreach (var cell in cells)
        {
            if (playerZone.Contains(cell))
            {
                foreach (var neighbor in GetNeighboursForInvasion(cell, Affil.Player))
                {
                    if (!playerInvasionZone.Contains(neighbor))
                    {
                        // Salta le celle all'angolo bottom-right
                        if (neighbor.x >= Width - 2 && neighbor.y >= Height - 2)
                            continue;

                        playerInvasionZone.Add(neighbor);
                    }
                }
            }
        }
    }

    public void AddToPlayerZone(int x, int y)
    {
        playerZone.Add(GetCell(x, y));
    }

    public bool IsInside(int x, int y)
    {
        return x >= 0 && x < Width && y >= 0 && y < Height;
    }

    public CellData GetCell(int x, int y)
    {
        // Out-of-range coordinates return null instead of throwing.
        if (!IsInside(x, y)) return null;
        return cells[x, y];
    }
    public void SetCellAffil(int x, int y, Affil affil)
    {
        if (IsInside(x, y))
        {
            cells[x, y].affil = affil;
        }
    }

    public List<CellData> GetNeighboursForInvasion(CellData cell, Affil affil)
    {
        var allNeighbours = GetNeighbours(cell);

        // Iterating backwards lets RemoveAt run without shifting entries that have not been
        // checked yet.
        for (int i = allNeighbours.Count - 1; i >= 0; i--)
        {
            // Cells the side already owns are dropped. For the enemy, blessed cells are dropped
            // too.
            if (allNeighbours[i].affil == affil || (allNeighbours[i].isBlocked && affil == Affil.Enemy))
            {
                allNeighbours.RemoveAt(i);
            }
        }

        return allNeighbours;
    }

    public List<CellData> GetNeighbours(CellData cell)
    {
        List<CellData> neighbours = new List<CellData>();

        int x = cell.x;
        int y = cell.y;

        // Right
        AddIfValid(neighbours, x + 1, y);
        // Left
        AddIfValid(neighbours, x - 1, y);
        // Up 
        AddIfValid(neighbours, x, y + 1);
        // Down 
        AddIfValid(neighbours, x, y - 1);

        return neighbours;
    }


    private void AddIfValid(List<CellData> list, int x, int y)
    {
        if (IsInside(x, y))
            list.Add(cells[x, y]);
    }
}
