using PelvaNix.Platformer2D;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Entity of a level tile that does not move by itself (terrain, hazards, water, story and
    /// power-up blocks). Tiles that need setup declare IBloxelsEntity again with their own
    /// InitializeEntity; the others need none.
    /// </summary>
    public abstract class StaticEntity : Entity, IBloxelsEntity
    {
        public void InitializeEntity(GameplayController controller)
        {
        }

        public void UninitializeEntity()
        {
        }
    }
}
