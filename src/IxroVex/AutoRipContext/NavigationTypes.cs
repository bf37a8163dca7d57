namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Which radio view a server response belongs to.
    /// </summary>
    public enum eRadioViewNavigationType
    {
        normal,
        main,
        favorite,
        favoritelist_manager,
        search,
        recording,
        wishhunting,
        banned
    }

    /// <summary>
    /// What the left side of the radio browser shows; parsed from the config string.
    /// </summary>
    public enum eLeftSideNavigationType
    {
        none,
        subgenres,
        countries,
        normal
    }
}
