using System;
using System.IO;
using Xunit;

/// <summary>
/// Plays the example's scene through its commands and keeps what the game printed.
/// </summary>
static class Game
{
    public static string Play(params string[] commands)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            foreach (var command in commands) Assert.Null(Host.Run(command));
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>A seeded game with the tutorial completed and the player's first turn begun.</summary>
    public static void Start(int seed = 1)
    {
        Host.Load(seed);
        Play("press Main.CompleteTutorial");
    }

    /// <summary>Lets time pass until the player's next turn begins.</summary>
    public static string UntilPlayerTurn()
    {
        var output = "";
        for (int i = 0; i < 100 && !Host.player.isPlayerTurn; i++) output += Play("wait 0.1");
        return output;
    }

    public static CellController Cell(int x, int y) => Host.grid.GetController(Host.grid.gridData.GetCell(x, y));
}
