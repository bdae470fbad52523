/*
 * Turns one text line into engine actions: frames to run, pointer moves and presses, a reflective
 * call on the scene's PlayerController, a screen resize, or a dump of the scene's state to the
 * given writer. Execute splits the line into words, dispatches on the first one and reads later
 * words through Number. The point, click and resize commands, and a call that finds its method,
 * then advance the engine by at least one Step so their effect is visible to the next line. The
 * result tells the reading loop whether to go on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The commands of the example, one a line: wait S, point X Y, click X Y, call METHOD [N],
    /// resize W H, show, quit.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Returns false once the program must end.
        /// </summary>
        public static bool Execute(string Line, TextWriter Output)
        {
            // Tabs and runs of spaces both separate words, so "click  10\t20" gives three words.
            string[] Words = Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and keeps the program running.
            if (Words.Length == 0) return true;
            switch (Words[0])
            {
                case "wait":
                    // Seconds become whole frames at 30 a second: wait 0.5 runs 15 frames, and
                    // wait 0.01 rounds to 0 and runs none.
                    EngineHost.Run(Number(Words, 1));
                    break;
                case "point":
                    EngineHost.MovePointer(new Vector2(Number(Words, 1), Number(Words, 2)));
                    EngineHost.Step();
                    break;
                case "click":
                    EngineHost.MovePointer(new Vector2(Number(Words, 1), Number(Words, 2)));
                    // The press and the release each get their own frame because Step clears both
                    // button flags at its end: GetMouseButtonDown is seen in the first frame and
                    // GetMouseButtonUp in the second.
                    EngineHost.PressPointer();
                    EngineHost.Step();
                    EngineHost.ReleasePointer();
                    EngineHost.Step();
                    break;
                case "call":
                    Call(Words, Output);
                    break;
                case "resize":
                    // Sizes are truncated from floats, so 1280.9 becomes 1280, and full screen is
                    // always asked for.
                    Screen.SetResolution((int)Number(Words, 1), (int)Number(Words, 2), true);
                    EngineHost.Step();
                    break;
                case "show":
                    Show(Output);
                    break;
                case "quit":
                    return false;
                default:
                    Output.WriteLine("Unknown command: {0}", Words[0]);
                    break;
            }
            // Even after a known command, the loop stops if a frame run above asked the
            // application to quit.
            return !EngineHost.QuitRequested;
        }

        private static float Number(string[] Words, int Index)
        {
            // Missing words read as 0, so "point 5" moves to (5, 0). Parsing ignores the machine's
            // culture, so the decimal separator is a dot, and a word that is not a number throws
            // out of Execute.
            return Index < Words.Length ? float.Parse(Words[Index], CultureInfo.InvariantCulture) : 0f;
        }

        /// <summary>
        /// What a UI button does: the PlayerController method of its click event, with its int
        /// argument, or the pointer's event data for an event trigger; then one frame runs.
        /// </summary>
        private static void Call(string[] Words, TextWriter Output)
        {
            PlayerController Player = UnityEngine.Object.FindObjectOfType<PlayerController>();
            // GetMethod without binding flags only finds public methods, matched by exact name.
            MethodInfo Method = Words.Length > 1 ? typeof(PlayerController).GetMethod(Words[1]) : null;
            if (Player == null || Method == null)
            {
                Output.WriteLine("Nothing to call: {0}", Words.Length > 1 ? Words[1] : string.Empty);
                return;
            }
            ParameterInfo[] Parameters = Method.GetParameters();
            object[] Arguments = new object[Parameters.Length];
            // The parameter list alone picks the argument. A single int takes the third word,
            // truncated, or 0 if it is missing. Any other single parameter gets pointer data at
            // the last pointer position, and a method without parameters gets an empty array.
            if (Parameters.Length == 1 && Parameters[0].ParameterType == typeof(int)) Arguments[0] = (int)Number(Words, 2);
            else if (Parameters.Length == 1) Arguments[0] = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            Method.Invoke(Player, Arguments);
            EngineHost.Step();
        }

        private static void Show(TextWriter Output)
        {
            Output.WriteLine("scene: {0}", EngineHost.CurrentSceneName);
            PlayerController Player = UnityEngine.Object.FindObjectOfType<PlayerController>();
            PlayerController.NavigationMode.IController Mode = Player != null ? Player.CurrentNavigationModeController : null;
            // The cast assumes the mode controller is a MonoBehaviour. The mode is printed by its
            // object name and by the name it gives for the player's current language.
            if (Mode != null) Output.WriteLine("mode: {0} ({1})", ((MonoBehaviour)Mode).name, Mode.GetModeName(Player.CurrentLanguage));
            if (Camera.main != null) Output.WriteLine("camera: {0}", Camera.main.transform.position);
            foreach (Text Item in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                Output.WriteLine("text {0}: {1}", Item.name, Item.text.ToEscapedString());
            }
            // Only touch-me targets whose object name starts with "Spot point" are listed, with
            // positions rounded to whole units.
            foreach (TouchMeTarget Item in UnityEngine.Object.FindObjectsOfType<TouchMeTarget>().Where(Item => Item.name.StartsWith("Spot point")))
            {
                Output.WriteLine("{0}: ({1:F0}, {2:F0})", Item.name, Item.transform.position.x, Item.transform.position.y);
            }
            Output.WriteLine("line strips: {0}", EngineHost.DrawnLineStrips.Count);
        }
    }
}
