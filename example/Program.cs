using System;

/// <summary>
/// Starts the game on the shipped level data, or on the file given, and reads one command a line.
/// </summary>
public static class Program
{
    public static void Main(string[] _Args)
    {
        GameScene Scene = new GameScene(_Args.Length > 0 ? _Args[0] : null);
        Console.WriteLine(Scene.Status());
        string Line;
        while ((Line = Console.ReadLine()) != null)
        {
            if (Scene.Run(Line))
                Console.WriteLine(Scene.Status());
            else
                Console.WriteLine("unknown command: " + Line);
        }
    }
}
