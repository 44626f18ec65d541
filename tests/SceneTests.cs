/*
 * Loads the scene with seed 3 and checks its starting layout: the counts of towers and farms,
 * empty corners around both bases, the 2 by 2 base blocks that share one MainBuild each, the cells
 * highlighted for invasion, and that the tutorial holds back the first player turn.
 */
using System.Linq;
using Xunit;
using static Game;

public class SceneTests
{
    [Fact]
    public void LoadedSceneIsReadyForTheFirstTurn()
    {
        Host.Load(3);
        var cells = Host.grid.gridData.cells.Cast<CellData>().ToList();
        Assert.Equal(10, cells.Count(c => c.buildtype == BuildType.Tower));
        Assert.Equal(6, cells.Count(c => c.buildtype == BuildType.Farm));
        Assert.All(cells.Where(c => c.x < 3 && c.y < 3 || c.x > 6 && c.y > 6), c => Assert.True(c.buildtype is BuildType.None or BuildType.Base));

        var playerBase = Cell(0, 0).build;
        Assert.IsType<MainBuild>(playerBase);
        Assert.All(new[] { Cell(1, 0), Cell(0, 1), Cell(1, 1) }, c => Assert.Same(playerBase, c.build));
        Assert.True(playerBase.playerView.activeSelf && !playerBase.enemyView.activeSelf);
        var enemyBase = Cell(9, 9).build;
        Assert.All(new[] { Cell(8, 8), Cell(8, 9), Cell(9, 8) }, c => Assert.Same(enemyBase, c.build));
        Assert.True(enemyBase.enemyView.activeSelf && !enemyBase.playerView.activeSelf);

        var highlighted = cells.Where(c => Cell(c.x, c.y).highlight.activeSelf).Select(c => (c.x, c.y));
        // These four are the cells beside the player's base block, x and y from 0 to 1.
        Assert.Equal(new[] { (0, 2), (1, 2), (2, 0), (2, 1) }, highlighted.OrderBy(c => c));
        Assert.True(Host.main.tutorial.activeSelf);
        Assert.False(Host.player.isPlayerTurn);
        Assert.Contains("PBp   PBp   .  *", Host.Screen());
    }
}
