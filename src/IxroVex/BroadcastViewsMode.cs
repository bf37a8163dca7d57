using ManagedInterfaces;
using System;
namespace IxroVex
{
    /// <summary>
    /// Holds the tile or list layout for station lists as one shared instance; the IsListBoxStyle_*
    /// flags are what the toggle buttons bind to.
    /// </summary>
    public class BroadcastViewsMode : BindableObject
    {
        public static BroadcastViewsMode Instance { get; private set; }
        static BroadcastViewsMode()
        {
            // Setting IsRadioTab to false matches the field default, so this assignment raises no
            // notifications.
            Instance = new BroadcastViewsMode();
            Instance.IsRadioTab = false;
        }

        public enum ViewAs { SmallTiles, SpacedTiles, LargeTiles, List, RadioTiles }

        bool isRadioTab = false;
        ViewAs viewMode = ViewAs.SmallTiles;

        private BroadcastViewsMode()
        {
            // The stored config int is only adopted if it names a ViewAs member; any other value
            // keeps SmallTiles.
            if (Enum.IsDefined(typeof(ViewAs), (ManagedConfig.CommonConfig.Instance.BroadcastViewsCurrentTilesMode)))
            {
                viewMode = (ViewAs)ManagedConfig.CommonConfig.Instance.BroadcastViewsCurrentTilesMode;
            }
        }

        public bool IsRadioTab
        {
            get { return isRadioTab; }
            set
            {
                // Every IsListBoxStyle_* flag depends on isRadioTab through SpacedTiles and
                // RadioTiles, so all of them are re-raised, not just IsRadioTab.
                if (value != isRadioTab)
                {
                    isRadioTab = value;
                    Notify("IsRadioTab");

                    Notify("ViewMode");

                    Notify("IsListBoxStyle_AsList");
                    Notify("IsListBoxStyle_SmallTiles");
                    Notify("IsListBoxStyle_SpacedTiles");
                    Notify("IsListBoxStyle_LargeTiles");
                    Notify("IsListBoxStyle_RadioTiles");
                }
            }
        }

        public ViewAs ViewMode
        {
            get { return viewMode; }
            set
            {
                // Config is written and the style flags re-raised only when the mode actually
                // changed.
                if (SetAndNotify(ref viewMode, value, "ViewMode"))
                {
                    ManagedConfig.CommonConfig.Instance.BroadcastViewsCurrentTilesMode = (int)value;

                    Notify("IsListBoxStyle_AsList");
                    Notify("IsListBoxStyle_SmallTiles");
                    Notify("IsListBoxStyle_SpacedTiles");
                    Notify("IsListBoxStyle_LargeTiles");
                    Notify("IsListBoxStyle_RadioTiles");
                }
            }
        }

        //Little hack because when not(isRadioTab) and we want to switch from SpacedTiles to whatever else, 
        //the radio tiles always have to take something and the only option would be smalltiles. which is passed and stored in config: 
        //Instead of making a new bool, we can actually override what id is displayed in the toggle buttons and leave the enum as is
        public bool IsListBoxStyle_AsList
        {
            get { return ViewMode == ViewAs.List; }
        }
        public bool IsListBoxStyle_SmallTiles
        {
            get { return ViewMode == ViewAs.SmallTiles; }
        }
        public bool IsListBoxStyle_SpacedTiles
        {
            // Outside the radio tab a stored RadioTiles shows as SpacedTiles, so exactly one
            // toggle stays lit while the enum keeps RadioTiles.
            get { return (!isRadioTab && ViewMode == ViewAs.RadioTiles) || ViewMode == ViewAs.SpacedTiles; }
        }
        public bool IsListBoxStyle_LargeTiles
        {
            get { return ViewMode == ViewAs.LargeTiles; }
        }
        public bool IsListBoxStyle_RadioTiles
        {
            // Only true on the radio tab; elsewhere RadioTiles is reported by
            // IsListBoxStyle_SpacedTiles instead.
            get { return isRadioTab && ViewMode == ViewAs.RadioTiles; }
        }
    }
}
