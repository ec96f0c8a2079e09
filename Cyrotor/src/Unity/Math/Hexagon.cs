using UnityEngine;

namespace Cyrotor.Unity.Math
{
    /// <summary>
    /// The metrics of the hexagons of the world grid. The hexagons stand on a vertex (pointy top); a row follows the
    /// previous one one side and a half further, and the odd rows are shifted by one apothem.
    /// </summary>
    public class Hexagon
    {
        /// <summary>
        /// The hexagon of radius one, on which the world is laid out.
        /// </summary>
        public static readonly Hexagon One = new Hexagon(1f);

        public Hexagon(float radius)
        {
            this.Radius = radius;
            this.Apothem = radius * Mathf.Cos(Mathf.PI / 6f);
            this.Width = 2f * this.Apothem;
            this.Side = 1.5f * radius;
        }

        /// <summary>
        /// Gets the distance from the center to a vertex.
        /// </summary>
        public float Radius { get; private set; }

        /// <summary>
        /// Gets the distance from the center to a side.
        /// </summary>
        public float Apothem { get; private set; }

        /// <summary>
        /// Gets the width, from one side to the opposite one: the distance between two tiles of a row.
        /// </summary>
        public float Width { get; private set; }

        /// <summary>
        /// Gets the distance between two rows: one side and a half, as the rows fit into each other.
        /// </summary>
        public float Side { get; private set; }

        /// <summary>
        /// Gets the center of a tile of the grid of unit hexagons (x along the columns, y along the rows), the first
        /// tile touching the axes.
        /// </summary>
        public static Vector2 GetGeometryPosition(int row, int column)
        {
            float x = column * Hexagon.One.Width + Hexagon.One.Apothem;
            if (row % 2 != 0)
            {
                x += Hexagon.One.Apothem;
            }

            return new Vector2(x, row * Hexagon.One.Side + Hexagon.One.Radius);
        }
    }
}
