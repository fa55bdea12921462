namespace PelvaNix.Bloxels.Login
{
    /// <summary>
    /// Where a purchase button was pressed: the help menu, the home screen, or the suggestion shown
    /// after a game.
    /// </summary>
    public enum PurchaseButtonType
    {
        HelpMenu,
        HomeScreen,
        PostGameSuggest
    }
}
