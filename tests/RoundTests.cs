/*
 * Plays whole rounds to check the enemy's turn and what follows it: invading two or three cells,
 * building a tower once the player leads by four, firing on a player building in reach, farms
 * paying the player, and the win and lose panels when a base dies. Cells are handed to the player
 * straight through GridData so a case can be set up without spending turns.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class RoundTests
{
    /// <summary>
    /// Takes each cell for the player in the data, then refreshes every cell's visuals so the scene
    /// matches before the next command.
    /// </summary>
    static void GivePlayer(params (int x, int y)[] cells)
    {
        foreach (var (x, y) in cells) Host.grid.gridData.PlayerInvasion(Host.grid.gridData.GetCell(x, y));
        Host.grid.RefreshAllCellVisual();
    }

    [Fact]
    public void EnemyInvadesTwoOrThreeCellsWithTheCurse()
    {
        Start();
        var enemy = Host.grid.gridData.enemyZone;
        var output = Play("press PlayerController.SkipTurn", "wait 0.7");
        // 0.7 seconds into the enemy turn no cell is taken yet; the zone still holds the four
        // cells of the enemy base.
        Assert.Equal(4, enemy.Count);
        output += UntilPlayerTurn();
        Assert.InRange(enemy.Count, 6, 7);
        Assert.All(enemy, c => Assert.True(c.affil == Affil.Enemy && Cell(c.x, c.y).enemyVisual.activeSelf));
        // Each cell gained prints one "rock-" line, so the count of that text equals the cells
        // gained, two or three.
        Assert.Equal(enemy.Count - 4, output.Split("rock-").Length - 1);
        Assert.True(((ParticleSystem)Object.FindObjectOfType(typeof(ParticleSystem))).isPlaying);
    }

    [Fact]
    public void EnemyBuildsATowerWhenItTrailsByFour()
    {
        Start();
        Play("press PlayerController.SkipTurn");
        UntilPlayerTurn();
        var first = Host.grid.gridData.enemyZone.First(c => c.buildtype == BuildType.None);
        // Three extra cells are not yet a lead of four, so no tower appears; the fourth, given
        // below, makes the enemy build on its first empty cell.
        GivePlayer((0, 5), (1, 5), (1, 3));
        var output = Play("press PlayerController.SkipTurn") + UntilPlayerTurn();
        Assert.Null(Cell(first.x, first.y).build);

        GivePlayer((4, 3));
        output = Play("press PlayerController.SkipTurn") + UntilPlayerTurn();
        Assert.True(Cell(first.x, first.y).build is Tower { enemyView.activeSelf: true });
        Assert.Equal(BuildType.Tower, first.buildtype);
        Assert.Contains("rock-", output);
    }

    [Fact]
    public void EnemyAttacksAPlayerBuildingInReach()
    {
        Start();
        GivePlayer((6, 7));
        var output = Play("press PlayerController.SetBuildTowerAction", "click 6 7") + UntilPlayerTurn();
        var tower = Cell(6, 7).build;
        // The tower is hit once, from 30 down to 15, and the enemy zone stays at four, so the
        // enemy took no cell this turn.
        Assert.Equal(15, tower.HP);
        Assert.Contains("laser once", output);
        Assert.Equal(4, Host.grid.gridData.enemyZone.Count);
    }

    [Fact]
    public void FarmsOnPlayerCellsPayAfterTheEnemyTurn()
    {
        Start();
        Play("press PlayerController.SkipTurn");
        UntilPlayerTurn();
        Play("wait 1");
        Assert.Equal(30, Host.player.resource);

        // (3,1) holds a farm; its payment of 5 arrives one second after the player's turn begins,
        // not at the turn's start.
        GivePlayer((3, 1));
        var output = Play("press PlayerController.SkipTurn") + UntilPlayerTurn();
        Assert.Contains("res once", output);
        Assert.Equal(30, Host.player.resource);
        Play("wait 1");
        Assert.Equal(35, Host.player.resource);
        Assert.Contains("resource: 35", Host.Screen());
    }

    [Fact]
    public void DestroyingTheEnemyBaseWins()
    {
        Start();
        ((Tower)Cell(0, 0).build).range = 20;
        Cell(9, 9).build.HP = 15;
        Play("press PlayerController.SetAttackAction", "click 8 8", "wait 5");
        Assert.True(Host.main.win.activeSelf);
        Assert.False(Cell(9, 9).build);
        Assert.Equal(4, Host.grid.gridData.enemyZone.Count);
        Assert.False(Host.player.isPlayerTurn);
    }

    [Fact]
    public void LosingThePlayerBaseLoses()
    {
        Start();
        ((Tower)Cell(9, 9).build).range = 20;
        Cell(0, 0).build.HP = 15;
        Play("press PlayerController.SkipTurn", "wait 5");
        Assert.True(Host.main.lose.activeSelf);
        Assert.False(Host.main.win.activeSelf);
        Assert.False(Host.player.isPlayerTurn);
    }
}
