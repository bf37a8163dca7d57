/*
 * XML-serializable list of user-defined stations; because of XmlElement, each item is written as a
 * repeated Items element with Name and Url attributes and no wrapping list element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TVPrograms
{
    public class UserTVCollection
    {
        [XmlElement]
        public List<UserTVItem> Items { get; set; } = new List<UserTVItem>();

        public class UserTVItem
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Url { get; set; }
        }
    }
}
