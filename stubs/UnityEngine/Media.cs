// Stand-in for the engine (Unity): scene loading, video players and local web requests. A video
// is prepared when its clip or file is there, but never decoded; a texture request reads a local
// file and decodes it with StbImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static AsyncOperation s_Loading;
        private static string s_LoadingScene;
        private static int s_LoadingFrames;

        /// <summary>
        /// The scene is loaded at the end of the frame.
        /// </summary>
        public static void LoadScene(string SceneName) { EngineHost.s_PendingScene = SceneName; }

        /// <summary>
        /// Progress rises a tenth a frame up to 0.9; the scene is activated at the end of the
        /// first frame that finds it there with activation allowed.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string SceneName)
        {
            s_Loading = new AsyncOperation();
            s_LoadingScene = SceneName;
            s_LoadingFrames = 0;
            return s_Loading;
        }

        internal static void UpdateLoading()
        {
            if (s_Loading == null) return;
            s_LoadingFrames = Math.Min(9, s_LoadingFrames + 1);
            s_Loading.m_Progress = s_LoadingFrames / 10f;
            if (s_LoadingFrames == 9 && s_Loading.allowSceneActivation)
            {
                s_Loading.m_Progress = 1f;
                s_Loading.m_IsDone = true;
                s_Loading = null;
                LoadScene(s_LoadingScene);
            }
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoAspectRatio
    {
        NoScaling,
        FitVertically,
        FitHorizontally,
        FitInside,
        FitOutside,
        Stretch
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct
    }

    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer Source);

        private static readonly List<VideoPlayer> s_Preparing = new List<VideoPlayer>();
        private int m_PrepareFrame;

        public VideoAspectRatio aspectRatio;
        public VideoAudioOutputMode audioOutputMode;
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoSource source;
        public string url;
        public VideoClip clip;

        public event EventHandler prepareCompleted;

        public Texture texture { get; private set; }
        public bool isPrepared { get { return texture != null; } }
        public bool isPlaying { get; private set; }

        public void Prepare()
        {
            if (!s_Preparing.Contains(this)) s_Preparing.Add(this);
            m_PrepareFrame = EngineHost.FrameCount;
        }

        /// <summary>
        /// Only sets the flag. Unlike Unity, it does not start preparing a player that is not yet
        /// prepared.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        /// <summary>
        /// A player whose clip is set, or whose url names a file that exists, is prepared on a
        /// later frame; the others wait.
        /// </summary>
        internal static void UpdatePlayers()
        {
            foreach (VideoPlayer Player in s_Preparing.ToArray())
            {
                if (Player.m_Destroyed)
                {
                    s_Preparing.Remove(Player);
                    continue;
                }
                bool Found = Player.source == VideoSource.VideoClip ? Player.clip != null : File.Exists(Networking.UnityWebRequest.ToFilePath(Player.url));
                if (EngineHost.FrameCount <= Player.m_PrepareFrame || !Found) continue;
                s_Preparing.Remove(Player);
                Player.texture = new Texture() { name = Player.clip != null ? Player.clip.name : Player.url };
                if (Player.prepareCompleted != null) Player.prepareCompleted(Player);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>
    /// Reads local files only: a plain path or a file:// address.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        /// <summary>
        /// Always false here, since no HTTP status is ever read.
        /// </summary>
        public bool isHttpError { get { return false; } }
        public string error { get; private set; }

        internal UnityWebRequest(string Url, DownloadHandler Handler)
        {
            url = Url;
            downloadHandler = Handler;
        }

        internal static string ToFilePath(string Url)
        {
            if (Url == null) return string.Empty;
            return Url.StartsWith("file://") ? new Uri(Url).LocalPath : Url;
        }

        /// <summary>
        /// Reads and decodes at once and returns an operation that is already done, unlike Unity,
        /// which completes the request on later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                ImageResult Image = ImageResult.FromMemory(File.ReadAllBytes(ToFilePath(url)), ColorComponents.RedGreenBlueAlpha);
                Texture2D Texture = new Texture2D(Image.Width, Image.Height) { name = Path.GetFileNameWithoutExtension(ToFilePath(url)) };
                Color32[] Pixels = new Color32[Image.Width * Image.Height];
                for (int Row = 0; Row < Image.Height; Row++)
                {
                    for (int Column = 0; Column < Image.Width; Column++)
                    {
                        int Source = ((Image.Height - 1 - Row) * Image.Width + Column) * 4;
                        Pixels[Row * Image.Width + Column] = new Color32(Image.Data[Source], Image.Data[Source + 1], Image.Data[Source + 2], Image.Data[Source + 3]);
                    }
                }
                Texture.SetPixels32(Pixels);
                ((DownloadHandlerTexture)downloadHandler).texture = Texture;
            }
            catch (Exception Error)
            {
                isNetworkError = true;
                error = Error.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation() { m_IsDone = true, m_Progress = 1f };
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string Uri) { return new UnityWebRequest(Uri, new DownloadHandlerTexture()); }
    }
}

namespace UnityEngine.Playables
{
    internal static class PlayablesNamespace { }
}

namespace UnityEngine.Events
{
    internal static class EventsNamespace { }
}
