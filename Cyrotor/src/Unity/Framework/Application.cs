using System.IO;
using Cyrotor.Unity.Runtime;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The application: its name, version, folders, focus, settings registry and preferences.
    /// </summary>
    public static class Application
    {
        public const string Name = "Cyrotor";

        private static Registry registry;

        /// <summary>
        /// The settings, with the values of Data/Registry.xml when there is one; values set while
        /// running are kept for the run.
        /// </summary>
        public static Registry Registry
        {
            get
            {
                return Application.registry ?? (Application.registry = new Registry(System.IO.Path.Combine(UnityEngine.Application.dataPath, "Registry.xml")));
            }
        }

        /// <summary>
        /// The version of the framework's assembly; a public build.
        /// </summary>
        public static readonly Version Version = new Version(typeof(Application).Assembly.GetName().Version, Accessibility.Public);

        /// <summary>
        /// Whether the application window has the focus; the bootloader follows the engine's focus messages.
        /// </summary>
        public static bool HasFocus { get; internal set; } = true;

        /// <summary>
        /// The engine's cache folder.
        /// </summary>
        public static string TempDirectory
        {
            get
            {
                return UnityEngine.Application.temporaryCachePath;
            }
        }

        /// <summary>
        /// "Save Games" in the engine's folder for the files kept between runs; made on first use.
        /// </summary>
        public static string GameSaveDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "Save Games");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            Diagnostics.Diagnostics.Log("[Application] Quit.");
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// Preferences kept in the settings registry.
        /// </summary>
        public static class FantasyPreferences
        {
            /// <summary>
            /// Lets the AI play the first empire too (e.g. to watch a game of AIs).
            /// </summary>
            public static bool EnableAIOnEmpire0
            {
                get
                {
                    return Application.Registry.GetValue<bool>("Preferences/EnableAIOnEmpire0", false);
                }
            }
        }
    }
}
