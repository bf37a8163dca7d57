using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The edition the program runs as: the view the licence manager names, every tab of it allowed.
    /// </summary>
    public class StartView : TormeraView
    {
        public StartView(TormeraViewType viewType)
        {
            initCurrentView(viewType);
            Instance = this;
        }

        protected override bool tabIsDisabledByStartupUtils(TormeraTabs tab)
        {
            return false;
        }
    }
}
