// The game's start: runs the first scene until GM has loaded __Setup02 (or stopped itself), quits so GM saves, prints the labels showing.
using System;
using UnityEngine;

namespace GameHost
{
    public static class Program
    {
        public static int Main()
        {
            GM gm = Scene.Build();
            Engine.RunUntil(() => Application.loadedLevelName == "__Setup02" || !gm.enabled, 120f);

            Application.Quit();
            Engine.RunUntil(() => Engine.hasQuit, 10f);

            Console.WriteLine("--- Showing on screen ---");
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (label.enabled)
                    Console.WriteLine(NGUIText.StripSymbols(label.text));
            }
            return Application.loadedLevelName == "__Setup02" ? 0 : 1;
        }
    }
}
