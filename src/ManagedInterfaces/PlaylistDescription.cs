namespace ManagedInterfaces
{
    /// <summary>
    /// A playlist as it is kept in the sync cloud. The tracks are PlaylistEntry items whose
    /// PlaylistId is this playlist's UUID.
    /// </summary>
    public class PlaylistDescription
    {
        public string Name { get; set; }
        public string UUID { get; set; }
        public bool Deleted { get; set; }

        public string GetUUID()
        {
            return UUID;
        }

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
