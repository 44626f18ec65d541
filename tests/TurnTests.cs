/*
 * Exercises the player's turn: the tutorial holding it back, one cursor per action, and the
 * invade, attack, build-tower and build-temple actions with their rules on reach, ownership and
 * price. An accepted action ends the player's turn, and UntilPlayerTurn lets the enemy's turn run
 * before the next one.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class TurnTests
{
    [Fact]
    public void TutorialGatesTheFirstTurnThenDriftsAway()
    {
        Host.Load(1);
        // Before CompleteTutorial, a click on the highlighted (2,0) is ignored and no turn has
        // begun.
        Play("click 2 0");
        Assert.Equal(Affil.None, Cell(2, 0).cellData.affil);
        Assert.False(Host.player.isPlayerTurn);

        var start = Host.main.tutorial.transform.position;
        Play("press Main.CompleteTutorial");
        Assert.True(Host.player.isPlayerTurn);
        // The tutorial hides at 20 seconds, not 19.9, and by then has moved 100 units up.
        Play("wait 19.9");
        Assert.True(Host.main.tutorial.activeSelf);
        Play("wait 0.1");
        Assert.False(Host.main.tutorial.activeSelf);
        Assert.Equal(start.y + 100, Host.main.tutorial.transform.position.y, 3);
    }

    [Fact]
    public void EachActionShowsOnlyItsCursor()
    {
        Start();
        var cursors = new[] { Host.player.invaseCurs, Host.player.attackCurs, Host.player.towerCurs, Host.player.templeCurs };
        Assert.Equal(new[] { true, false, false, false }, cursors.Select(c => c.activeSelf));
        // Pairs each action with the cursor it shows: attack 1, tower 2, temple 3, and invasion
        // wraps to 0 through (i + 1) % 4.
        foreach (var (action, index) in new[] { "SetAttackAction", "SetBuildTowerAction", "SetBuildTempleAction", "SetInvasionAction" }.Select((a, i) => (a, (i + 1) % 4)))
        {
            Play("press PlayerController." + action);
            Assert.Equal(Enumerable.Range(0, 4).Select(i => i == index), cursors.Select(c => c.activeSelf));
        }
    }

    [Fact]
    public void InvadingTakesAHighlightedCellWithItsBuilding()
    {
        Start();
        // (5,5) is not highlighted and (20,20) lies off the 10 by 10 grid, so neither click takes
        // a cell or ends the turn.
        Play("click 5 5", "click 20 20");
        Assert.True(Host.player.isPlayerTurn);
        Assert.Equal(Affil.None, Cell(5, 5).cellData.affil);

        var output = Play("click 1 2", "wait 0.2");
        Assert.Equal(Affil.Player, Cell(1, 2).cellData.affil);
        Assert.False(Host.player.isPlayerTurn);
        // The affiliation changes at once, but the cell still looks neutral 0.2 seconds in and
        // turns to the player's view only after more time.
        Assert.True(Cell(1, 2).neutralVisual.activeSelf);
        Play("wait 0.2");
        Assert.True(Cell(1, 2).playerVisual.activeSelf && !Cell(1, 2).neutralVisual.activeSelf);
        Assert.True(Cell(1, 3).highlight.activeSelf && !Cell(1, 2).highlight.activeSelf);
        Assert.Contains("playerivasion", output);

        UntilPlayerTurn();
        // (1,3) was highlighted once (1,2) was taken, and the building on it passes to the player
        // with the cell.
        Play("click 1 3", "wait 0.5");
        Assert.Equal(Affil.Player, Cell(1, 3).cellData.affil);
        Assert.True(Cell(1, 3).build.playerView.activeSelf && !Cell(1, 3).build.neutralView.activeSelf);
    }

    [Fact]
    public void AttackDamagesInReachUntilTheBuildingDies()
    {
        Start();
        // None of these three clicks is accepted, so the turn stays with the player.
        Play("press PlayerController.SetAttackAction", "click 3 1", "click 7 2", "click 5 5");
        Assert.True(Host.player.isPlayerTurn);

        var tower = (Tower)Cell(1, 3).build;
        var output = Play("click 1 3");
        Assert.False(Host.player.isPlayerTurn);
        output += UntilPlayerTurn();
        // One attack takes 15 HP and leaves the bar half full, so the tower started at 30.
        Assert.Equal(15, tower.HP);
        Assert.Equal(0.5f, tower.Bar.fillAmount);
        Assert.Contains("laser once", output);
        Assert.Contains("damage once", output);

        // A player tower in reach too: the base fires first and kills, and the tower holds fire.
        Play("press PlayerController.SetInvasionAction", "click 2 0");
        UntilPlayerTurn();
        Play("press PlayerController.SetBuildTowerAction", "click 2 0");
        UntilPlayerTurn();
        output = Play("press PlayerController.SetAttackAction", "click 1 3") + UntilPlayerTurn();
        Assert.False(tower);
        // Its death clears both the controller's build and the cell's build type.
        Assert.Null(Cell(1, 3).build);
        Assert.Equal(BuildType.None, Cell(1, 3).cellData.buildtype);
        Assert.DoesNotContain("canon once", output);
    }

    [Fact]
    public void BuildingATowerNeedsAnEmptyOwnCellAndThePrice()
    {
        Start();
        Play("click 2 0");
        UntilPlayerTurn();
        // (3,0) is not the player's and (0,0) already holds the base, so neither click builds.
        Play("press PlayerController.SetBuildTowerAction", "click 3 0", "click 0 0");
        Host.player.resource = 19;
        Play("click 2 0");
        Assert.True(Host.player.isPlayerTurn);
        Assert.Null(Cell(2, 0).build);

        // A tower costs 20: 19 is refused and leaves the turn with the player, while 30 leaves 10.
        Host.player.resource = 30;
        var output = Play("click 2 0", "wait 0.7");
        Assert.Equal(10, Host.player.resource);
        Assert.Contains("resource: 10", Host.Screen());
        Assert.True(Cell(2, 0).build is Tower { playerView.activeSelf: true });
        Assert.Equal(3, output.Split("wood once").Length - 1);
    }

    [Fact]
    public void TempleBlessesItsBlockUntilItDies()
    {
        Start();
        Play("click 2 0");
        UntilPlayerTurn();
        Play("press PlayerController.SetBuildTempleAction", "click 2 0");
        // The temple takes all 30 and turns the block x 1 to 3, y 0 to 1 to the player, blocked,
        // which highlights (3,2) beyond it.
        Assert.Equal(0, Host.player.resource);
        Assert.Contains("resource: 0 ", Host.Screen());
        var grid = Host.grid.gridData;
        var block = grid.cells.Cast<CellData>().Where(c => c.x >= 1 && c.x <= 3 && c.y <= 1).ToList();
        Assert.All(block, c => Assert.True(c.affil == Affil.Player && c.isBlocked && Cell(c.x, c.y).playerVisual.activeSelf));
        Assert.True(Cell(3, 1).build.playerView.activeSelf);
        Assert.True(Cell(3, 2).highlight.activeSelf);

        // The temple dies and no longer blocks any cell of its block.
        Cell(2, 0).build.TakeDamage(20);
        Assert.Null(Cell(2, 0).build);
        Assert.All(block, c => Assert.False(c.isBlocked));

        // (2, 0) is listed twice, invaded and blessed: the enemy takes it from the player's zone.
        grid.EnemyInvasion(grid.GetCell(2, 0));
        Assert.DoesNotContain(grid.GetCell(2, 0), grid.playerZone);
    }

    [Fact]
    public void SkippingHandsTheTurnToTheEnemy()
    {
        Start();
        Play("press PlayerController.SkipTurn");
        Assert.False(Host.player.isPlayerTurn);
        Play("wait 1");
        // One second into the enemy turn it has taken cells beyond its four, and the player's
        // highlighted (2,0) is still nobody's.
        Assert.True(Host.grid.gridData.enemyZone.Count > 4);
        Assert.Equal(Affil.None, Cell(2, 0).cellData.affil);
    }
}
