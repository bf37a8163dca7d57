/*
 * One search hit as the client reports it, and sendSearchResults posts a list of these. The
 * constructor sets every string to empty text and every flag to false, and it starts position,
 * rating and view counts at -1 rather than 0.
 */
using jData.media;

namespace IxroVex.TormeraServerAPI
{
    public class SearchResultToSend
    {
        public string plugin { get; set; }
        public string artistName { get; set; }
        public string titleName { get; set; }
        public string fullName { get; set; }
        public string duration { get; set; }
        public bool isVideo { get; set; }
        public int position { get; set; }
        public int ratingByUsersInSource { get; set; }
        public int viewsByUsersInSource { get; set; }
        public bool hasSeparateArtistsAndTitles { get; set; }

        public readonly ResolvingInformation resolvingInformation;

        public string uploader { get; set; }

        public SearchResultToSend()
        {
            this.plugin = string.Empty;
            this.artistName = string.Empty;
            this.titleName = string.Empty;
            this.fullName = string.Empty;
            this.duration = string.Empty;
            this.isVideo = false;
            this.position = -1;
            this.ratingByUsersInSource = -1;
            this.viewsByUsersInSource = -1;
            this.hasSeparateArtistsAndTitles = false;
            // Readonly reference, so callers fill this ResolvingInformation in place rather than
            // replacing it.
            this.resolvingInformation = new ResolvingInformation();
            this.uploader = string.Empty;
        }
    }
}
