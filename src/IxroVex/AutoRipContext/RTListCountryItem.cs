using System;
using System.Xml.Serialization;
using jData.broadcast;
using jData.broadcast.orm;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Type to wrap the basic <see cref="Country"/> item to display it in a list view structure
    /// </summary>
    public class RTListCountryItem : RTListLabelItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTListCountryItem"/> class
        /// </summary>
        /// <param name="ctr">The source country that is wrapped by this</param>
        public RTListCountryItem(Country ctr)
            : base(ctr)
        {
            CountryUID = ctr.countryUID;
        }

        /// <summary>
        /// Leaves CountryUID null, because there is no source country to take it from.
        /// </summary>
        public RTListCountryItem() : base()
        {
        }
      

        public String CountryUID
        {
            get; set;
        }
    }
}
