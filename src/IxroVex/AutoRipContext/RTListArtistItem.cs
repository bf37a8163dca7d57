using System;
using System.Xml.Serialization;
using jData.broadcast;
using jData.broadcast.orm;

namespace IxroVex.AutoRipContext
{      
    /// <summary>
    /// This type is equal to <see cref="RTListLabelItem"/> and used to display an artist item in any list view structure
    /// </summary>
    public class RTListArtistItem : RTListLabelItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTListArtistItem"/> class with a given <see cref="Artist"/> object
        /// </summary>
        /// <param name="art">Specifies the source artist content item</param>
        public RTListArtistItem(Artist art) : base(art)
        {
            ArtistUID = art.artistUID;
        }


        public String ArtistUID
        {
            get; set;
        }
    }

    /// <summary>
    /// Adds nothing to the base type; the separate type name is the only difference.
    /// </summary>
    public class RTListArtistItem_WithoutNavigation: RTListArtistItem
    {
        public RTListArtistItem_WithoutNavigation(Artist art): base(art)
        {

        }
    }

    /// <summary>
    /// Simple separator item to render a listbox separator between groups of items
    /// </summary>
    public class RTSeparatorItem : RTListItem
    {
        /// <summary>
        /// Carries no data; the item only marks a gap between groups in a list.
        /// </summary>
        public RTSeparatorItem() : base()
        {

        }
  
    }

}
