/*
 * Holds the text, navigation URL and logo of one breadcrumb label for display, and forwards clicks
 * to a callback supplied by its creator.
 */
using System;
namespace IxroVex
{
    public class BreadcrumbItem
    {
        private jData.broadcast.Label jLabel = null;
        private Action<BreadcrumbItem> actionOnClicked = null;

        public BreadcrumbItem(jData.broadcast.Label label, Action<BreadcrumbItem> clicked)
        {
            actionOnClicked = clicked;
            jLabel = label;
            // The text and URL are copied from the label once here, so later changes to the label
            // are not seen; a null label throws.
            DisplayText = jLabel.text;
            NavigationUrl = jLabel.navigationURL;
            Logo = new IxroVex.Utils.CachedServerImage(jLabel.logo);
            ShowArrowAfterBreadcrumb = true;
        }

        public String DisplayText { get; private set; }
        public String NavigationUrl { get; private set; }
        public SolneTor.CachedImageBase Logo { get; private set; }
        public Boolean ShowArrowAfterBreadcrumb { get; set; }

        public void OnClicked()
        {
            // With no callback a click does nothing. Passing this lets one handler serve every
            // item.
            if (actionOnClicked != null)
            {
                actionOnClicked(this);
            }
        }
    }
}
