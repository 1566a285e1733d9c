// The start: builds the game's scene, then reads a player's commands from standard input, one a
// line, and prints what the screen shows after each.
using System;

public static class Program
{
    public static void Main()
    {
        GameScene scene = new GameScene();
        Console.Write(scene.Report());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            try
            {
                Console.Write(scene.Command(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
