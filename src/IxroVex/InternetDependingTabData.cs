/*
 * Declares a single read-write IsEnabled flag for tab data that depends on internet access.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface InternetDependingTabData
    {
        //-----------------------------------------------------------------------//
        bool IsEnabled
        {
            get;
            set;
        }
        //-----------------------------------------------------------------------//
    }
}
