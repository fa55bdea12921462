/// <summary>
/// Keys of SoundManager's sfx lookup.
/// </summary>
public enum SFX
{
}
