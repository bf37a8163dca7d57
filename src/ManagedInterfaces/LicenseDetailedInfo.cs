namespace ManagedInterfaces
{
    /// <summary>
    /// One licence as the dialog server is told about it. productid and regtype hold the numbers of
    /// TormeraProductId and TormeraRegistrationType.
    /// </summary>
    public class LicenseDetailedInfo
    {
        public int productid;
        public int regtype;
        public string license;
        public int serial;
        public string licensedversion;
    }
}
