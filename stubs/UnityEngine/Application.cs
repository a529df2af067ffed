// Stand-in for Unity's Application, Debug, Resources and SceneManager: the data folder, Quit,
// the system language, logging to standard error, text assets beside the program, and scene
// reloads through the host's builder.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The languages the game tells apart.</summary>
    public enum SystemLanguage { English, Czech, Slovak, German, Polish, French, Spanish, Unknown }

    /// <summary>The running program.</summary>
    public static class Application
    {
        static string dataPath = Path.GetFullPath("save");

        /// <summary>Where saved data lives: a folder the host sets.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            internal set => dataPath = Path.GetFullPath(value);
        }

        public static string version => "1.0";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => false;

        /// <summary>Whether something asked the program to end.</summary>
        internal static bool QuitRequested { get; set; }

        /// <summary>From the LANG setting: cs or sk, else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                return lang.StartsWith("cs") ? SystemLanguage.Czech : lang.StartsWith("sk") ? SystemLanguage.Slovak : SystemLanguage.English;
            }
        }

        /// <summary>Ends the run: the scripts hear of it, the preferences are written, and the host stops.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Engine.Quit();
            PlayerPrefs.Save();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Logging, to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        /// <summary>Also kept for the host, which can tell a run that threw.</summary>
        public static void LogException(Exception exception)
        {
            StandIn.Exceptions.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    /// <summary>A text file shipped with the game.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    /// <summary>Assets shipped under Resources/ beside the program. Only text is shipped.</summary>
    public static class Resources
    {
        /// <summary>A text asset from Resources/path.txt; fonts, sounds, shaders and textures are not shipped, so those are null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Object)) return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene.</summary>
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    /// <summary>Scene loading: the host builds the scene again.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.ActiveScene, name = "Cottage" };

        /// <summary>At the end of the frame every object goes and the host's builder makes the scene anew.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

        public static void LoadScene(string sceneName) => Engine.LoadScene(0);
    }
}
