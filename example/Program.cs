// The example host's start: loads the main scene as the engine would, then reads one command a line
// from standard input until quit, the end of input, or the game quitting.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.Start();
        Console.WriteLine("Claw crane on the engine stand-in. Commands: " + Host.Commands);
        string line;
        while (!Application.HasQuit && (line = Console.ReadLine()) != null && Host.Run(line))
        {
        }
    }
}
