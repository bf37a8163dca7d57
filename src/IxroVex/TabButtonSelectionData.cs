/*
 * Describes one tab button: the tab it selects, its resource kind and the button group it belongs
 * to, all fixed by the constructor. Only IsButtonVisible can change afterwards, and it raises no
 * change notification.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public class TabButtonSelectionData
    {
        public TormeraTabs TabButtonsSelection
        {
            get;
            private set;
        }


        public TabResNames TabResourceType
        {
            get;
            private set;
        }

        public TabButtonGroupType OwnerGroupType
        {
            get;
            private set;
        }

        public bool IsButtonVisible
        {
            get;
            set;
        }

        public TabButtonSelectionData(TormeraTabs tabButton, TabResNames tabResourceType, TabButtonGroupType ownerGroupType, bool showButton)
        {
            TabButtonsSelection = tabButton;
            TabResourceType = tabResourceType;
            OwnerGroupType = ownerGroupType;
            IsButtonVisible = showButton;
        }
    }
}
