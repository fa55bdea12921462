namespace PelvaNix
{
    /// <summary>
    /// A cell of a row-major grid: row r counts up from the first row, column c along it.
    /// </summary>
    [System.Serializable]
    public struct GridLocation
    {
        public int r;
        public int c;

        /// <summary>
        /// x is the column and y the row.
        /// </summary>
        public GridLocation(int x, int y)
        {
            c = x;
            r = y;
        }

        /// <summary>
        /// Row-major index: column 2 of row 1 on a 13-wide grid is 15.
        /// </summary>
        public int ToFlatIndex(int width)
        {
            return r * width + c;
        }

        public static int FlatIndexOf(int x, int y, int width)
        {
            return y * width + x;
        }

        public static GridLocation FromFlatIndex(int index, int width)
        {
            return new GridLocation(index % width, index / width);
        }
    }
}
