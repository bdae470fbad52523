using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the engine's part: registers the scenes, loads the first one (the argument, else
    /// "Loading"), then turns each line of standard input into frames and input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Args)
        {
            Scenes.Register();
            EngineHost.LoadScene(Args.Length > 0 ? Args[0] : "Loading");
            string Line;
            while (!EngineHost.QuitRequested && (Line = Console.ReadLine()) != null)
            {
                if (!Commands.Execute(Line, Console.Out)) break;
            }
            return 0;
        }
    }
}
