using System;
using UnityEngine;

/// <summary>
/// Starts the game and reads one command a line until input ends or the game quits. An optional
/// first argument seeds Random.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.Load(args.Length > 0 ? int.Parse(args[0]) : null);
        Console.WriteLine(Host.Legend);
        Console.Write(Host.Screen());
        string line;
        while (!Application.isQuitting && (line = Console.ReadLine()) != null)
        {
            var error = Host.Run(line);
            if (error != null) Console.WriteLine(error);
            if (!Application.isQuitting) Console.Write(Host.Screen());
        }
    }
}
