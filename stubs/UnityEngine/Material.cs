// Stands in for the engine's UnityEngine.Material: a shader with the property values set on it, held by property id.
// A material answers HasProperty for the properties that hold a value (no shader declares any here).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader and its property values.
    /// </summary>
    public class Material : Object
    {
        private const string ColorProperty = "_Color";

        private readonly Dictionary<int, object> values;

        public Material(Shader shader)
        {
            this.shader = shader;
            this.name = string.Empty;
            this.values = new Dictionary<int, object>();
        }

        /// <summary>
        /// A copy of the source material: its shader, name and property values.
        /// </summary>
        public Material(Material source)
        {
            this.shader = source.shader;
            this.name = source.name;
            this.values = new Dictionary<int, object>(source.values);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// The main color, property "_Color".
        /// </summary>
        public Color color
        {
            get { return this.GetColor(Material.ColorProperty); }
            set { this.SetColor(Material.ColorProperty, value); }
        }

        public bool HasProperty(string propertyName)
        {
            return this.HasProperty(Shader.PropertyToID(propertyName));
        }

        public bool HasProperty(int nameID)
        {
            // Unity answers from the properties that the material's shader declares, whether or
            // not a value was set; here only a property set through one of the setters counts, so
            // a property set on a material whose shader never declares it still answers true.
            return this.values.ContainsKey(nameID);
        }

        public void SetFloat(string propertyName, float value)
        {
            this.values[Shader.PropertyToID(propertyName)] = value;
        }

        public float GetFloat(string propertyName)
        {
            object value;
            return this.values.TryGetValue(Shader.PropertyToID(propertyName), out value) && value is float ? (float)value : 0f;
        }

        public void SetColor(string propertyName, Color color)
        {
            this.SetVector(Shader.PropertyToID(propertyName), color);
        }

        public void SetColor(int nameID, Color color)
        {
            this.SetVector(nameID, color);
        }

        public Color GetColor(string propertyName)
        {
            Vector4 vector = this.GetVector(Shader.PropertyToID(propertyName));
            return new Color(vector.x, vector.y, vector.z, vector.w);
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            this.SetVector(Shader.PropertyToID(propertyName), vector);
        }

        public void SetVector(int nameID, Vector4 vector)
        {
            this.values[nameID] = vector;
        }

        public Vector4 GetVector(string propertyName)
        {
            return this.GetVector(Shader.PropertyToID(propertyName));
        }

        public Vector4 GetVector(int nameID)
        {
            object value;
            return this.values.TryGetValue(nameID, out value) && value is Vector4 ? (Vector4)value : Vector4.zero;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            this.SetTexture(Shader.PropertyToID(propertyName), texture);
        }

        public void SetTexture(int nameID, Texture texture)
        {
            this.values[nameID] = texture;
        }

        public Texture GetTexture(int nameID)
        {
            object value;
            return this.values.TryGetValue(nameID, out value) ? value as Texture : null;
        }
    }
}
