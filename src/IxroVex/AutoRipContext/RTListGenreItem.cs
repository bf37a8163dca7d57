/*
 * List label built from a genre that also keeps the genre's unique ID.
 */
using jData.broadcast;



namespace IxroVex.AutoRipContext
{
    public class RTListGenreItem : RTListLabelItem
    {
        public RTListGenreItem(Genre gnr)
            : base(gnr)
        {
            GenreUID = gnr.genreUID;
        }

        public string GenreUID { get; set; }
    }
}
