// Stands in for the engine's UnityEngine.Application: the player's paths and Quit, which ends EngineLoop.Run.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The running player: its folders and its end.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// The game's data folder, Data beside the program.
        /// </summary>
        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        /// <summary>
        /// The folder that keeps the player's files between runs, under the user's temporary folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Application.Folder("Persistent"); }
        }

        /// <summary>
        /// The player's cache folder, under the user's temporary folder.
        /// </summary>
        public static string temporaryCachePath
        {
            get { return Application.Folder("Cache"); }
        }

        /// <summary>
        /// Ends the run: EngineLoop stops after this frame and sends OnApplicationQuit.
        /// </summary>
        public static void Quit()
        {
            EngineLoop.IsQuitting = true;
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "UnityEnginePlayer", name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
