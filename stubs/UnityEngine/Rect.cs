// Stands in for the engine's UnityEngine.Rect: an axis-aligned 2D rectangle (screen, GUI and texture areas).
namespace UnityEngine
{
    /// <summary>
    /// A rectangle from its corner (x, y), width and height.
    /// </summary>
    public struct Rect
    {
        public Rect(float left, float top, float width, float height)
            : this()
        {
            this.x = left;
            this.y = top;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }

        public float y { get; set; }

        public float width { get; set; }

        public float height { get; set; }

        public float xMin
        {
            get { return this.x; }
        }

        public float yMin
        {
            get { return this.y; }
        }

        public float xMax
        {
            get { return this.x + this.width; }
        }

        public float yMax
        {
            get { return this.y + this.height; }
        }

        /// <summary>
        /// Inside when the point lies within the minimum edges (included) and the maximum edges (excluded).
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= this.xMin && point.x < this.xMax && point.y >= this.yMin && point.y < this.yMax;
        }

        public bool Contains(Vector3 point)
        {
            return this.Contains(new Vector2(point.x, point.y));
        }
    }
}
