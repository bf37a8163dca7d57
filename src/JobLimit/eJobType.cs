namespace JobLimit
{
    /// <summary>
    /// Kind of recording job limit. JobLimitDataModel writes the data-layer names (dataAmount,
    /// trackCount, timeDown, endTime, noLimit); JobLimitBusinessLogicCSS writes the kernel-side
    /// names for the same kinds: DataLimit is the data amount, SongLimit the countdown in minutes,
    /// TimeLimit the end time (hours and minutes), TrackLimit the track count and Unlimited no
    /// limit.
    /// </summary>
    public enum eJobType
    {
        noLimit = 0,
        dataAmount = 1,
        trackCount = 2,
        timeDown = 3,
        endTime = 4,

        Unlimited = noLimit,
        DataLimit = dataAmount,
        TrackLimit = trackCount,
        SongLimit = timeDown,
        TimeLimit = endTime
    }
}
