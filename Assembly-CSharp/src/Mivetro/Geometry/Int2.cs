namespace Mivetro.Geometry
{
    /// <summary>
    /// A pair of integers (a size or a grid index).
    /// </summary>
    public struct Int2
    {
        public int X;

        public int Y;

        public Int2(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
