namespace BelsaTra.RSControls.ListBoxBehaviors
{
    /// <summary>
    /// How a list box scrolls when items are added. The spellings of "no scrolling" used across
    /// the program all mean None.
    /// </summary>
    public enum Autoscroll
    {
        None = 0,
        none = None,
        No_Scroll = None,
        Autoscroll_None = None,
        ToBottom = 1,
    }
}
