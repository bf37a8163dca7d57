/*
 * A placeholder display item standing for no selection: invalid, not playable and labelled for
 * logs.
 */
namespace SolneTor
{
    internal class NoSelectionItem : ItemDisplayData
    {
        public NoSelectionItem()
        {
            id4Logging = "NO SELECTION ITEM";
            isValidSelection = false;
            IsPlayable = false;
        }
    }
}
