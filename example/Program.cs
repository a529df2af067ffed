using System;
using System.Globalization;
using UnityEngine;

namespace Cottage.Example
{
    /// <summary>
    /// The start: reads commands from standard input, one a line, and prints every text that
    /// appears on the screen after the game time, buttons in brackets. End of input quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var host = new Host("save");
            host.Appeared += (time, text) => Console.WriteLine($"[{time:0.0}] {text}");
            host.Frame();
            string line;
            while (!StandIn.QuitRequested && (line = Console.ReadLine()) != null)
                if (!host.Run(line)) Console.Error.WriteLine("Cannot do: " + line.Trim());
            if (!StandIn.QuitRequested) Application.Quit();
            return 0;
        }
    }
}
