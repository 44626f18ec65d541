/*
 * Checks GridData on its own, without the scene host: a fresh 10 by 10 grid, the order and count
 * of neighbours, and how the two invasion frontiers treat a blocked cell. The assembly attribute
 * runs every test class one at a time, as they share the static Host and the redirected console.
 */
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GridDataTests
{
    [Fact]
    public void NewGridNeighboursAndInvasionFrontiers()
    {
        var grid = new GridData(10, 10);
        Assert.All(grid.cells.Cast<CellData>(), c => Assert.True(c.affil == Affil.None && c.buildtype == BuildType.None && !c.isBlocked));

        var inner = grid.GetNeighbours(grid.GetCell(4, 4)).Select(c => (c.x, c.y));
        // Neighbours come right, left, up, down; a corner cell has two and an edge cell three.
        Assert.Equal(new[] { (5, 4), (3, 4), (4, 5), (4, 3) }, inner);
        Assert.Equal(2, grid.GetNeighbours(grid.GetCell(0, 0)).Count);
        Assert.Equal(3, grid.GetNeighbours(grid.GetCell(0, 5)).Count);

        // (5,5) is blessed: the enemy's frontier leaves it out, the player's does not.
        grid.GetCell(5, 5).isBlocked = true;
        grid.SetCellAffil(4, 5, Affil.Enemy);
        grid.AddToEnemyZone(4, 5);
        grid.SetCellAffil(6, 5, Affil.Player);
        grid.AddToPlayerZone(6, 5);
        grid.UpdateEnemyInvasion();
        grid.UpdatePlayerInvasion();
        Assert.DoesNotContain(grid.GetCell(5, 5), grid.enemyInvasionZone);
        // The three left are (3,5), (4,4) and (4,6), the neighbours of (4,5) other than the
        // blocked one.
        Assert.Equal(3, grid.enemyInvasionZone.Count);
        Assert.Contains(grid.GetCell(5, 5), grid.playerInvasionZone);
    }
}
