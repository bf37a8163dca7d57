/*
 * A single stored record as exchanged with the server: id, modified time, sort index and a payload
 * string.
 */
using System;

namespace IxroVex.TormeraSync.Engine
{
    public class WeaveBasicObject
    {
        public WeaveBasicObject()
        {
            id = string.Empty;
            modified = Double.NaN;
            payload = string.Empty;
            sortindex = -1;
        }

        /// <summary>
        /// Unlike the default constructor, these leave modified and sortindex at 0, and this one
        /// also leaves payload null.
        /// </summary>
        public WeaveBasicObject(String id)
        {
            this.id = id;
        }

        public WeaveBasicObject(String id, String payload)
        {
            this.id = id;
            this.payload = payload;
        }

        public string id { get; set; }
        
        public double modified { get; set; }
        public int sortindex { get; set; }
        public string payload { get; set; }
    }
}
