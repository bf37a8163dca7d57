namespace jData.types.broadcast
{
    /// <summary>
    /// Label as stored in the server's database.
    /// </summary>
    public class DBLabel : jData.CommonDataListItem
    {
    }
}
