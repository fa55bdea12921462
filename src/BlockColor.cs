/// <summary>
/// The colour of one block of the physical board, and the slot a pixel takes in a frame's 9-entry
/// palette lookup. Values 0 to 8 index the default decorations, the game editor's config options
/// and tile prefabs, and are the class labels of the capture classifier; 0 is an empty cell.
/// </summary>
public enum BlockColor : byte
{
    Blank = 0,
    Red = 1,
    Orange = 2,
    Yellow = 3,
    Green = 4,
    Blue = 5,
    Purple = 6,
    Pink = 7,
    White = 8,

    /// <summary>
    /// Not a board colour: the key of black, the colour written as transparent in shared GIFs.
    /// </summary>
    Black = 9,

    /// <summary>
    /// Not a board colour: the key of the game editor's tile prefab for midground art.
    /// </summary>
    Ice = 10,

    /// <summary>
    /// The eraser tool and an empty cell are the blank colour.
    /// </summary>
    None = Blank,
    Empty = Blank,

    /// <summary>
    /// Midground tiles are stored as blocks of the blank colour.
    /// </summary>
    Midground = Blank,

    /// <summary>
    /// Enemy blocks are the ones whose art may be a whole character.
    /// </summary>
    Character = Purple,
    Player = Purple
}
