namespace ManagedInterfaces
{
    /// <summary>
    /// One track of a playlist as it is kept in the sync cloud.
    /// </summary>
    public class PlaylistEntry
    {
        /// <summary>
        /// UUID of the playlist the track belongs to.
        /// </summary>
        public string PlaylistId { get; set; }
        public string UUID { get; set; }
        public bool Deleted { get; set; }

        public void SetUUID(string uuid)
        {
            UUID = uuid;
        }

        public bool IsDeleted()
        {
            return Deleted;
        }

        public void SetDeleted()
        {
            Deleted = true;
        }
    }
}
