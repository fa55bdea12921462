namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Home of the data extension helpers; TitleScreenPanel imports it under the alias
    /// DataExtensions and calls nothing from it, the helpers themselves living in
    /// DecorationExtensions, CharacterExtensions, FrameExtensions and GameExtensions.
    /// </summary>
    public static class ExtensionsUtility
    {
    }
}
