namespace PelvaNix.Utilities.Drawing
{
    /// <summary>
    /// A round brush: the cell offsets from its centre that a stroke covers. Size 0 is one cell;
    /// a larger size is the radius, so Brush(3) covers every cell within 3 cells of the centre.
    /// </summary>
    public sealed class Brush
    {
        public readonly int size;
        public readonly IntPoint2D[] offsets;

        public Brush(int size)
        {
            this.size = size;

            var points = new System.Collections.Generic.List<IntPoint2D>();
            for (int y = -size; y <= size; y++)
            {
                for (int x = -size; x <= size; x++)
                {
                    if (x * x + y * y <= size * size)
                    {
                        points.Add(new IntPoint2D(x, y));
                    }
                }
            }

            offsets = points.ToArray();
        }
    }
}
