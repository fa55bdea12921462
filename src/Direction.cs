/// <summary>
/// The four grid directions, then the diagonals the runtime uses for facing.
/// </summary>
public enum Direction
{
    Up,
    Right,
    Down,
    Left,
    UpRight,
    DownRight,
    DownLeft,
    UpLeft
}
