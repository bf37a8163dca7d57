namespace jData.broadcast.radio.filter
{
    /// <summary>
    /// Filter the server offers for a radio list.
    /// </summary>
    public class baseFilter
    {
        public string filterName { get; set; }
        public string filterDescription { get; set; }
        public string filterTooltip { get; set; }
    }

    public class booleanFilter : baseFilter
    {
        public int active { get; set; }
    }
}
