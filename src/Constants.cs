/// <summary>
/// Named numbers the colour tools use: one (block colour ids are bay ids plus one) and minus one
/// (the register indicator moves down, so its offset is negated).
/// </summary>
public static class Constants
{
    public const int INT_ONE = 1;
    public const int NEG_ONE = -1;
}
