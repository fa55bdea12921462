namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    /// <summary>
    /// Geometry of a physical board, in the board units CapturePreviewDisplay draws it in: a square
    /// board of 259 units holding a 13x13 grid of 10.83-unit blocks with 4.7-unit gutters.
    /// </summary>
    public class GameBoard
    {
        private const float BOARD_UNITS = 259f;
        private const float CUBE_UNITS = 10.83f;
        private const float CUBE_GUTTER = 4.7f;
        private const int CELLS = 13;

        public readonly GameBoardSize size;
        public readonly GameBoardType type;

        public GameBoard(GameBoardSize size, GameBoardType type)
        {
            this.size = size;
            this.type = type;
        }

        /// <summary>
        /// Distance from the board's centre to one of its outer corners (half its diagonal).
        /// </summary>
        public float centerToCorner()
        {
            return HalfDiagonal(BOARD_UNITS);
        }

        /// <summary>
        /// Distance from the board's centre to the outer corner of its grid of blocks; always less
        /// than centerToCorner.
        /// </summary>
        public float centerToGridCorner()
        {
            return HalfDiagonal((CELLS * CUBE_UNITS) + ((CELLS - 1) * CUBE_GUTTER));
        }

        private static float HalfDiagonal(float side)
        {
            return side * 0.5f * 1.41421356f;
        }
    }
}
