/*
 * Licence record holding one public text field meant for display.
 */
namespace ManagedInterfaces
{
    public class LicenseData
    {
        public string displayString;
    }
}
