/*
 * Copies a server filter's name, description and tooltip into a settable object; the
 * boolean-filter constructor also sets IsActive.
 */
namespace IxroVex.AutoRipContext
{
    public class ServerSide_Filter
    {
        public ServerSide_Filter() { }

        public ServerSide_Filter(jData.broadcast.radio.filter.baseFilter filter)
        {
            Name            = filter.filterName;
            Description     = filter.filterDescription;
            Tooltip         = filter.filterTooltip;
        }


        public ServerSide_Filter(jData.broadcast.radio.filter.booleanFilter filter)
            : this((jData.broadcast.radio.filter.baseFilter)filter)
        {
            // Only an active value of exactly 1 counts as active; 0 or any other value gives
            // false.
            IsActive        = filter.active == 1 ? true : false;
        }



        public string Name {get;set;}
        public string Description {get;set;}
        public bool IsActive {get;set;}
        public string Tooltip {get;set;}
    }
}
