namespace MOP
{
    /// <summary>
    /// Opens a radio station on the radio tab's single-station page; RTBusinessLogic registers
    /// itself here when it is built.
    /// </summary>
    public static class RadioStationsManager
    {
        internal static IxroVex.AutoRipContext.RTBusinessLogic RadioBusinessLogic;

        public static void showStationInItemDisplay(string streamUID)
        {
            RadioBusinessLogic?.NewApiNavigate2SingleStation(new IxroVex.AutoRipContext.RTStreamItem { StreamUID = streamUID });
        }
    }
}
