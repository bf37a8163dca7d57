/*
 * Declares the two calls a broadcast tab view accepts: selecting an item, passed as an untyped
 * object, and taking focus.
 */
using System.Windows.Controls;

namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IBroadcastTabView
    {
        //-----------------------------------------------------------------------//
        void setSelectedItem(object item);
        void focus();
        //-----------------------------------------------------------------------//
    }
}
