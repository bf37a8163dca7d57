namespace DVDRip
{
    /// <summary>
    /// Receives the user's choices on the DVD ripping pages; the engine's DVD ripper, which feeds
    /// the wizard's data model.
    /// </summary>
    public interface IDVDRipBusinessLogic
    {
        DVDRipDataModel DataModel { get; }

        void OnSelectedDvdTitleChanged(string title);

        void OnSelectedAudioStreamChanged();
    }

    /// <summary>
    /// One title of the inserted disc.
    /// </summary>
    public class DVDTitle
    {
        public DVDTitle(string title, int index)
        {
            Title = title;
            Index = index;
        }

        public string Title { get; private set; }

        public int Index { get; private set; }
    }
}
