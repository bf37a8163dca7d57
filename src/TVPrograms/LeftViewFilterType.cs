namespace TVPrograms
{
    /// <summary>
    /// What the left side list of the TV view filters by.
    /// </summary>
    public enum LeftViewFilterType
    {
        Channels,
        Genres,
        Time,
    }
}
