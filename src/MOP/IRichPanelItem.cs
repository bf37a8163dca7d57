namespace MOP
{
    /// <summary>
    /// Row of a rich list panel: a header, an image row or a normal row, on one or two lines.
    /// </summary>
    public interface IRichPanelItem
    {
        bool isHeaderItem();

        bool isImageItem();

        bool isNormalItem();

        bool displayOnTwoLines();
    }
}
