namespace TVPrograms
{
    /// <summary>
    /// Sort order of the TV program list, sent to the server as RANK, NAME or DATE.
    /// </summary>
    public enum ItemsOrderType
    {
        ranking,
        broadcastName,
        date,
    }
}
