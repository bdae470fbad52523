using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the example's scenes and commands as a user of the example would.
    /// </summary>
    public static class Kiosk
    {
        static Kiosk()
        {
            Scenes.Register();
        }

        public static void Load(string Scene)
        {
            Screen.SetResolution(1920, 1080, true);
            EngineHost.QuitRequested = false;
            EngineHost.MovePointer(Vector2.zero);
            EngineHost.Logs.Clear();
            UnityEngine.Random.InitState(7);
            EngineHost.LoadScene(Scene);
        }

        /// <summary>
        /// Loads the kiosk and opens main mode in the given language.
        /// </summary>
        public static void StartMainMode(int Language = 0)
        {
            Load("Main");
            Do("wait 1", "call SleepMode_ClickOnStartButton " + Language, "wait 2");
        }

        public static string Do(params string[] Lines)
        {
            StringWriter Output = new StringWriter();
            foreach (string Line in Lines) Commands.Execute(Line, Output);
            Assert.DoesNotContain(EngineHost.Logs, Line => Line.StartsWith("Exception"));
            return Output.ToString();
        }

        /// <summary>
        /// The command that points at a place of the picture given in 0..1 picture coordinates.
        /// </summary>
        public static string PointAt(float X, float Y, string Command = "point")
        {
            Vector3 Screen = Camera.main.WorldToScreenPoint(Player.PictureComposer.GetWorldPosition(X, Y));
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1:F1} {2:F1}", Command, Screen.x, Screen.y);
        }

        public static void StepUntil(System.Func<bool> Condition, float MaxSeconds)
        {
            for (int Frame = 0; Frame < MaxSeconds * EngineHost.FramesPerSecond && !Condition(); Frame++) EngineHost.Step();
            Assert.True(Condition());
        }

        public static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        public static PlayerController Player { get { return Find<PlayerController>(); } }
        public static T Mode<T>() { return Player.GetComponentsInChildren<T>(true).First(); }
    }
}
