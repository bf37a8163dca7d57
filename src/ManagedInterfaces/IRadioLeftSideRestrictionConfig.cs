/*
 * Get/set pairs for the column view (an int) and the restriction type (a string).
 */
namespace ManagedInterfaces
{
    public interface IRadioLeftSideRestrictionConfig
    {
        int getColumnView();
        void setColumnView(int value);
        string getRestrictionType();
        void setRestrictionType(string value);
    }
}
