/*
 * Converts WeaveBasicObject values to and from JSON text with fastJSON. It takes the Guid and
 * dataset settings from fastJSON's global instance but lets each converter choose whether null
 * properties are written. ConvertBack accepts either a single object or an array and never throws;
 * when the text cannot be read, it returns an empty or partial list.
 */
using System;
using System.Collections.Generic;

using System.Collections;

namespace IxroVex.TormeraSync.Engine
{
    public class WBOToJSONConverter
    {
        /// <summary>
        /// The constructor always overwrites this, so the initializer's global default never takes
        /// effect.
        /// </summary>
        private Boolean _serializeNullValues = fastJSON.JSON.Instance.SerializeNullValues;

        public WBOToJSONConverter(Boolean serializeNullValues)
        {
            _serializeNullValues = serializeNullValues; 
        }

        public String Convert(WeaveBasicObject wbo)
        {
            return fastJSON.JSON.Instance.ToJSON(wbo, false, fastJSON.JSON.Instance.UseFastGuid, fastJSON.JSON.Instance.UseOptimizedDatasetSchema, this._serializeNullValues);
        }

        public String Convert(List<WeaveBasicObject> wboList)
        {
            return fastJSON.JSON.Instance.ToJSON(wboList, false, fastJSON.JSON.Instance.UseFastGuid, fastJSON.JSON.Instance.UseOptimizedDatasetSchema, this._serializeNullValues);
        }

        /// <summary>
        /// decodedEverything starts as false and then holds whatever fastJSON sets it to.
        /// </summary>
        public List<WeaveBasicObject> ConvertBack(String jsonString, out Boolean decodedEverything)
        {
            List<WeaveBasicObject> wboList = new List<WeaveBasicObject>();
            decodedEverything = false;

            try
            {
                Object obj = fastJSON.JSON.Instance.ToObject(jsonString, typeof(WeaveBasicObject), ref decodedEverything);
                if (obj != null)
                {
                    // A top-level object gives a one-element list; an array gives each of its
                    // non-null elements.
                    if (obj is WeaveBasicObject)
                    {
                        wboList.Add(obj as WeaveBasicObject);
                    }
                    else if (obj is ArrayList)
                    {
                        ArrayList al = obj as ArrayList;
                        // An element that is not a WeaveBasicObject makes the cast throw; the
                        // catch keeps the elements added before it.
                        foreach (WeaveBasicObject wbo in al)
                        {
                            if (wbo != null)
                            {
                                wboList.Add(wbo);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { 
            }
            return wboList;
        }

        /// <summary>
        /// For callers that do not need to know whether decoding was complete.
        /// </summary>
        public List<WeaveBasicObject> ConvertBack(String jsonString)
        {
            bool decodedEverything;
            return ConvertBack(jsonString, out decodedEverything);
        }
    }
}
