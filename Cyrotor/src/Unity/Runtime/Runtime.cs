using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
    /// <summary>
    /// The application's runtime: its state machine runs the runtime states (RuntimeState). The
    /// runtime registry holds the game rules' values (Data/Runtime.xml) and the game server's ports.
    /// </summary>
    public class Runtime
    {
        private static Registry registry;

        public Runtime()
        {
            this.FiniteStateMachine = new FiniteStateMachine();
        }

        public static Registry Registry
        {
            get
            {
                return Runtime.registry ?? (Runtime.registry = new Registry(System.IO.Path.Combine(UnityEngine.Application.dataPath, "Runtime.xml")));
            }
        }

        public static ushort SteamPort
        {
            get
            {
                return Runtime.Registry.GetValue<ushort>("Runtime/SteamPort", 8766);
            }
        }

        public static ushort GamePort
        {
            get
            {
                return Runtime.Registry.GetValue<ushort>("Runtime/GamePort", 27015);
            }
        }

        public static ushort QueryPort
        {
            get
            {
                return Runtime.Registry.GetValue<ushort>("Runtime/QueryPort", 27016);
            }
        }

        public static string Version
        {
            get
            {
                return Cyrotor.Unity.Framework.Application.Version.ToString();
            }
        }

        /// <summary>
        /// The game folder name that the game server announces.
        /// </summary>
        public static string ModDir
        {
            get
            {
                return Cyrotor.Unity.Framework.Application.Name;
            }
        }

        public FiniteStateMachine FiniteStateMachine { get; private set; }
    }
}
