// Stand-in for the engine (Unity): the host's side of the engine. The program that plays the
// engine's part registers its scenes here, loads one, then runs the frames and feeds the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class SceneData
        {
            public string Name;
        }

        public const int FramesPerSecond = 30;

        private static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static SceneData s_CurrentScene = new SceneData() { Name = string.Empty };
        internal static int s_Suspended;
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        internal static string s_PendingScene;

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; set; }
        public static string CurrentSceneName { get { return s_CurrentScene.Name; } }
        /// <summary>
        /// Every line that Debug printed.
        /// </summary>
        public static readonly List<string> Logs = new List<string>();
        /// <summary>
        /// The line strips that GL recorded in the last frame.
        /// </summary>
        public static IReadOnlyList<GL.LineStrip> DrawnLineStrips { get { return GL.s_LastFrame; } }

        public static void RegisterScene(string Name, Action Build) { s_SceneBuilders[Name] = Build; }

        /// <summary>
        /// Destroys the current scene's objects, builds the named scene, then wakes its objects as
        /// when a scene loads.
        /// </summary>
        public static void LoadScene(string Name)
        {
            Action Build;
            if (!s_SceneBuilders.TryGetValue(Name, out Build))
            {
                Debug.LogErrorFormat("Scene '{0}' couldn't be loaded because it has not been registered", Name);
                return;
            }
            foreach (GameObject Item in s_Objects.Where(Item => Item.m_Scene == s_CurrentScene && Item.transform.parent == null).ToArray())
            {
                DestroyNow(Item);
            }
            s_CurrentScene = new SceneData() { Name = Name };
            GL.s_LastFrame = new List<GL.LineStrip>();
            s_Suspended++;
            try
            {
                Build();
            }
            finally
            {
                s_Suspended--;
            }
            Canvas.UpdateRootCanvases();
            foreach (GameObject Item in s_Objects.Where(Item => Item.m_Scene == s_CurrentScene && Item.transform.parent == null).ToArray())
            {
                Refresh(Item);
            }
        }

        /// <summary>
        /// A prefab: an object outside every scene, copied with Instantiate.
        /// </summary>
        public static GameObject CreatePrefab(string Name, params Type[] Components)
        {
            s_Suspended++;
            try
            {
                GameObject Prefab = new GameObject(Name, Components);
                Prefab.m_Scene = null;
                return Prefab;
            }
            finally
            {
                s_Suspended--;
            }
        }

        public static void MovePointer(Vector2 Position) { Input.s_MousePosition = Position; }
        public static void PressPointer()
        {
            Input.s_ButtonDown = true;
        }
        public static void ReleasePointer()
        {
            Input.s_ButtonUp = true;
        }

        /// <summary>
        /// Runs frames until the seconds have passed or the application quits.
        /// </summary>
        public static void Run(float Seconds)
        {
            int Frames = (int)Math.Round(Seconds * FramesPerSecond);
            for (int Index = 0; Index < Frames && !QuitRequested; Index++) Step();
        }

        /// <summary>
        /// One frame: Start, Update, coroutines, media, OnPostRender of the cameras' objects, then
        /// the destructions and the scene load asked for during the frame.
        /// </summary>
        public static void Step()
        {
            FrameCount++;
            // Time advances by a fixed 1/30 second per Step here, not by real time as in Unity, so
            // time and deltaTime depend only on the number of frames run.
            Time.s_DeltaTime = 1f / FramesPerSecond;
            Time.s_Time += Time.s_DeltaTime;
            Canvas.UpdateRootCanvases();
            foreach (MonoBehaviour Item in s_Behaviours.ToArray())
            {
                if (IsRunnable(Item) && !Item.m_Started)
                {
                    Item.m_Started = true;
                    Invoke(Item, "Start");
                }
            }
            foreach (MonoBehaviour Item in s_Behaviours.ToArray())
            {
                if (IsRunnable(Item) && Item.m_Started) Invoke(Item, "Update");
            }
            foreach (Coroutine Item in s_Coroutines.ToArray())
            {
                if (Item.IsReady) Item.Resume();
            }
            s_Coroutines.RemoveAll(Item => Item.m_Done);
            Video.VideoPlayer.UpdatePlayers();
            SceneManagement.SceneManager.UpdateLoading();
            GL.s_CurrentFrame = new List<GL.LineStrip>();
            foreach (Camera Item in Object.FindObjectsOfType<Camera>().Where(Item => Item.enabled))
            {
                foreach (MonoBehaviour Behaviour in Item.gameObject.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (IsRunnable(Behaviour)) Invoke(Behaviour, "OnPostRender");
                }
            }
            GL.s_LastFrame = GL.s_CurrentFrame;
            Input.s_ButtonDown = false;
            Input.s_ButtonUp = false;
            foreach (Object Item in s_PendingDestroy.ToArray())
            {
                if (Item is GameObject) DestroyNow((GameObject)Item);
                else DestroyNow((Component)Item);
            }
            s_PendingDestroy.Clear();
            if (s_PendingScene != null)
            {
                string Name = s_PendingScene;
                s_PendingScene = null;
                LoadScene(Name);
            }
        }

        private static bool IsRunnable(MonoBehaviour Item) { return !Item.m_Destroyed && Item.m_GameObject.m_Live && Item.enabled; }

        /// <summary>
        /// Calls the life cycle of an object and of its children whose activity in the scene
        /// changed: Awake and OnEnable when it becomes active, OnDisable when it stops, which also
        /// stops its coroutines.
        /// </summary>
        internal static void Refresh(GameObject Item)
        {
            if (s_Suspended > 0 || Item.m_Destroyed) return;
            bool Live = Item.activeInHierarchy && Item.IsInScene;
            if (Live != Item.m_Live)
            {
                Item.m_Live = Live;
                foreach (MonoBehaviour Behaviour in Item.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (Item.m_Live != Live) break;
                    if (Live) Wake(Behaviour);
                    else Disable(Behaviour);
                }
            }
            foreach (Transform Child in Item.transform.m_Children.ToArray()) Refresh(Child.gameObject);
        }

        internal static void Wake(MonoBehaviour Item)
        {
            if (!Item.m_Awoken)
            {
                Item.m_Awoken = true;
                Invoke(Item, "Awake");
            }
            if (IsRunnable(Item) && !Item.m_EnableNotified)
            {
                Item.m_EnableNotified = true;
                Invoke(Item, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour Item)
        {
            if (!Item.m_GameObject.m_Live) StopCoroutines(Item);
            if (Item.m_EnableNotified)
            {
                Item.m_EnableNotified = false;
                Invoke(Item, "OnDisable");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour Owner, IEnumerator Routine)
        {
            if (!Owner.m_GameObject.m_Live)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the the game object '{0}' is inactive!", Owner.name);
                return null;
            }
            Coroutine Item = new Coroutine() { m_Owner = Owner };
            Item.m_Stack.Push(Routine);
            s_Coroutines.Add(Item);
            Item.Resume();
            return Item;
        }

        internal static void StopCoroutines(MonoBehaviour Owner)
        {
            foreach (Coroutine Item in s_Coroutines.Where(Item => Item.m_Owner == (object)Owner)) Item.m_Done = true;
        }

        private static void DestroyNow(GameObject Item)
        {
            if (Item.m_Destroyed) return;
            List<GameObject> Objects = new List<GameObject>();
            Gather(Item, Objects);
            foreach (GameObject Each in Objects)
            {
                foreach (MonoBehaviour Behaviour in Each.m_Components.OfType<MonoBehaviour>()) Disable(Behaviour);
                Each.m_Live = false;
            }
            foreach (GameObject Each in Objects)
            {
                foreach (Component Component in Each.m_Components.ToArray()) DestroyNow(Component);
                Each.m_Destroyed = true;
                s_Objects.Remove(Each);
            }
            if (Item.transform.parent != null) Item.transform.parent.m_Children.Remove(Item.transform);
        }

        private static void Gather(GameObject Item, List<GameObject> Objects)
        {
            Objects.Add(Item);
            foreach (Transform Child in Item.transform.m_Children) Gather(Child.gameObject, Objects);
        }

        private static void DestroyNow(Component Item)
        {
            if (Item.m_Destroyed) return;
            MonoBehaviour Behaviour = Item as MonoBehaviour;
            if (Behaviour != null)
            {
                StopCoroutines(Behaviour);
                Disable(Behaviour);
                if (Behaviour.m_Awoken) Invoke(Behaviour, "OnDestroy");
                s_Behaviours.Remove(Behaviour);
            }
            Item.m_Destroyed = true;
            if (!(Item is Transform)) Item.m_GameObject.m_Components.Remove(Item);
        }

        /// <summary>
        /// Calls a message method, private ones included, as the engine does; an exception is
        /// logged and the frame goes on.
        /// </summary>
        private static void Invoke(MonoBehaviour Item, string Name)
        {
            KeyValuePair<Type, string> Key = new KeyValuePair<Type, string>(Item.GetType(), Name);
            MethodInfo Method;
            if (!s_Methods.TryGetValue(Key, out Method))
            {
                for (Type Type = Item.GetType(); Method == null && Type != typeof(MonoBehaviour); Type = Type.BaseType)
                {
                    Method = Type.GetMethod(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_Methods[Key] = Method;
            }
            if (Method == null) return;
            try
            {
                Method.Invoke(Item, null);
            }
            catch (TargetInvocationException Error)
            {
                Debug.LogException(Error.InnerException);
            }
        }
    }

    public static class Time
    {
        internal static float s_Time;
        internal static float s_DeltaTime;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        /// <summary>
        /// Only the size is kept here: the full-screen argument is ignored, whereas Unity also
        /// switches the full-screen mode.
        /// </summary>
        public static void SetResolution(int Width, int Height, bool FullScreen)
        {
            s_Width = Width;
            s_Height = Height;
        }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    public static class Input
    {
        internal static Vector3 s_MousePosition;
        internal static bool s_ButtonDown;
        internal static bool s_ButtonUp;
        internal static readonly List<Touch> s_Touches = new List<Touch>();

        public static bool simulateMouseWithTouches { get; set; }
        public static Vector3 mousePosition { get { return s_MousePosition; } }
        /// <summary>
        /// Always zero in this stub, whereas Unity reports the scroll wheel's movement for the
        /// frame.
        /// </summary>
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static int touchCount { get { return s_Touches.Count; } }

        public static Touch GetTouch(int Index) { return s_Touches[Index]; }
        /// <summary>
        /// Only button 0 is ever pressed here, so other buttons always report false, whereas Unity
        /// also tracks the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int Button) { return Button == 0 && s_ButtonDown; }
        public static bool GetMouseButtonUp(int Button) { return Button == 0 && s_ButtonUp; }
    }

    public static class Application
    {
        /// <summary>
        /// The data folder copied beside the running program.
        /// </summary>
        public static string dataPath { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "data"); } }
        /// <summary>
        /// Always false here, whereas Unity returns true when running inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Debug
    {
        private static void Write(string Line)
        {
            EngineHost.Logs.Add(Line);
            Console.WriteLine(Line);
        }

        public static void Log(object Message) { Write(Convert.ToString(Message)); }
        public static void LogFormat(string Format, params object[] Arguments) { Write(string.Format(Format, Arguments)); }
        public static void LogWarning(object Message) { Write("Warning: " + Message); }
        public static void LogWarningFormat(string Format, params object[] Arguments) { Write("Warning: " + string.Format(Format, Arguments)); }
        public static void LogError(object Message) { Write("Error: " + Message); }
        public static void LogErrorFormat(string Format, params object[] Arguments) { Write("Error: " + string.Format(Format, Arguments)); }
        public static void LogException(Exception Error) { Write("Exception: " + Error); }
        /// <summary>
        /// An editor gizmo: nothing is drawn.
        /// </summary>
        public static void DrawLine(Vector3 Start, Vector3 End, Color Color) { }
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;

        public TextAsset(string Text) { m_Text = Text; }

        public string text { get { return m_Text; } }
    }

    public static class Resources
    {
        /// <summary>
        /// A text asset is read from Resources/PATH.txt under the data folder; nothing else is
        /// served.
        /// </summary>
        public static T Load<T>(string Path) where T : Object
        {
            string FilePath = System.IO.Path.Combine(Application.dataPath, "Resources", Path + ".txt");
            if (typeof(T) != typeof(TextAsset) || !System.IO.File.Exists(FilePath)) return null;
            return (T)(Object)new TextAsset(System.IO.File.ReadAllText(FilePath)) { name = System.IO.Path.GetFileName(Path) };
        }

        /// <summary>
        /// Returns an operation that is already done with progress 1, whereas in Unity the
        /// unloading runs asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation() { m_IsDone = true, m_Progress = 1f }; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;
    }
}
