// Stands in for the engine's UnityEngine.Shader. No shader programs ship, so a shader is its name; Find answers the
// one shader of that name. Property names map to ids that stay the same for the run, and the global values and
// keywords that the code sets are held (nothing draws with them).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader, known by its name; holds the global shader values.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        internal static readonly Dictionary<int, object> GlobalValues = new Dictionary<int, object>();

        internal static readonly HashSet<string> GlobalKeywords = new HashSet<string>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The shader of that name (the same object on every call).
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!Shader.shaders.TryGetValue(name, out shader))
            {
                shader = new Shader(name);
                Shader.shaders.Add(name, shader);
            }

            return shader;
        }

        /// <summary>
        /// The id of a shader property name; the same name always gives the same id.
        /// </summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!Shader.propertyIds.TryGetValue(name, out id))
            {
                id = Shader.propertyIds.Count + 1;
                Shader.propertyIds.Add(name, id);
            }

            return id;
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            Shader.SetGlobalFloat(Shader.PropertyToID(propertyName), value);
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            Shader.GlobalValues[nameID] = value;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
            Shader.SetGlobalVector(Shader.PropertyToID(propertyName), vec);
        }

        public static void SetGlobalVector(int nameID, Vector4 vec)
        {
            Shader.GlobalValues[nameID] = vec;
        }

        public static void SetGlobalColor(int nameID, Color color)
        {
            Shader.GlobalValues[nameID] = (Vector4)color;
        }

        public static void SetGlobalTexture(string propertyName, Texture tex)
        {
            Shader.GlobalValues[Shader.PropertyToID(propertyName)] = tex;
        }

        public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat)
        {
            Shader.GlobalValues[Shader.PropertyToID(propertyName)] = mat;
        }

        public static void EnableKeyword(string keyword)
        {
            Shader.GlobalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            Shader.GlobalKeywords.Remove(keyword);
        }
    }
}
