namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// What a block does in play, by its colour.
    /// </summary>
    public enum BlockType : byte
    {
        None = BlockColor.Blank,
        Hazard = BlockColor.Red,
        Action = BlockColor.Orange,
        Item = BlockColor.Yellow,
        Terrain = BlockColor.Green,
        Water = BlockColor.Blue,
        Enemy = BlockColor.Purple,
        Powerup = BlockColor.Pink,
        Story = BlockColor.White
    }

    /// <summary>
    /// Narrows a block type down: which item an item block holds.
    /// </summary>
    public enum Specif : byte
    {
        Any,
        Coin
    }
}
