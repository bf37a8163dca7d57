/*
 * Holds one zoom level with an ordered list of (key, importance) pairs. The list is filled from an
 * array, by AddImportance, or by parsing a text line in LoadFromText. ToString writes the same
 * "zoom: value<separator> value" layout that LoadFromText reads back. Both directions format and
 * parse numbers with the current culture, so text should be read on a machine with the same
 * decimal separator it was written with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxroVex
{
   /// <summary>
   /// Supporting points are points taken from the result statistics of my importance measure for a series of zoom levels
   /// </summary>
    public class MUAlgorithmSuportingPoints
    {
     

        /// <summary>
        /// Creates a supporting point for zoom value zoom and importance values for the number of particles
        /// </summary>
        public MUAlgorithmSuportingPoints(double zoom, double[] values)
        {
            // Keys are the array positions 0..n-1, so the list keeps the order of the input array.
            this.ImportanceList = new List<KeyValuePair<int,double>>();
            this.ZoomLevel = zoom;
            int currIndex = 0;
            foreach (var elem in values)
            {
                this.ImportanceList.Add(new KeyValuePair<int, double>(currIndex, elem));
                currIndex++;
            }
        }

        /// <summary>
        /// Sorts in descending zoom order, for example 4.0 before 2.0. It never returns 0, so two
        /// points with equal zoom both report 1 and their relative order after sorting is not
        /// fixed.
        /// </summary>
        public static int Compare(MUAlgorithmSuportingPoints a, MUAlgorithmSuportingPoints b)
        {
            if (a.ZoomLevel > b.ZoomLevel)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Returns the value of the last pair, which is the lowest only if the values were added in
        /// descending order. An empty list gives 0.0.
        /// </summary>
        public double GetLowest()
        {
            if (ImportanceList.Count > 0)
            {
                return ImportanceList[ImportanceList.Count - 1].Value;
            }
            else
                return 0.0f;
        }

        /// <summary>
        /// Second-to-last pair's value. Lists with fewer than two entries give 0.0.
        /// </summary>
        public double Get2ndLowest()
        {
            if (ImportanceList.Count > 1)
            {
                return ImportanceList[ImportanceList.Count - 2].Value;
            }
            else
                return 0.0f;
        }


        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(ZoomLevel);
            strBuilder.Append(": ");
            // The count lets the loop put a separator and space between values but not after the
            // last one.
            int cnt = ImportanceList.Count();
            int currCnt = 0;
            foreach (var elem in ImportanceList)
            {
                strBuilder.Append(string.Format("{0:F9}",elem.Value)); 
                if (++currCnt != cnt)
                {
                    strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
                    strBuilder.Append(' ');
                }
            }

            return strBuilder.ToString();
        }

        public MUAlgorithmSuportingPoints()
        {
            ImportanceList = new List<KeyValuePair<int, double>>();
        }

        public double ZoomLevel { get; set; }

        public List<KeyValuePair<int, double>> ImportanceList { get; private set; }

        public void AddImportance(int itemSize, double minImportance)
        {
            this.ImportanceList.Add(new KeyValuePair<int, double>(itemSize, minImportance));
        }

        /// <summary>
        /// A missing key makes GetPoint return default(KeyValuePair), so this yields 0.0, the same
        /// as a stored value of 0.0.
        /// </summary>
        public double GetImportance(int itemSize)
        {
            return GetPoint(itemSize).Value;
        }

        public KeyValuePair<int, double> GetPoint(int itemSize)
        {
            return ImportanceList.FirstOrDefault(i => i.Key == itemSize);
        }

        /// <summary>
        /// Parses "zoom: v0&lt;separator&gt; v1 ..." into a new instance, with keys 0..n-1 in text
        /// order. Only lists of exactly 9 or 2 values are accepted. On a bad zoom, bad value or
        /// wrong count it returns null and sets outError. Without a colon it also returns null,
        /// because algPts is never created. For example "2.5: 0.1&lt;separator&gt; 0.2" gives zoom
        /// 2.5 and pairs (0, 0.1) and (1, 0.2).
        /// </summary>
        public static MUAlgorithmSuportingPoints LoadFromText(string text, out string outError)
        {
            outError = "OK";
            // No sign or exponent flags are set, so "-1" or "1E-5" fail to parse, while thousands
            // grouping is accepted.
            NumberStyles style = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
            CultureInfo culture = CultureInfo.CurrentCulture;
            MUAlgorithmSuportingPoints algPts = null;
            int colonIndex = text.IndexOf(":");
            if (colonIndex >= 0)
            {
                algPts = new MUAlgorithmSuportingPoints();
                string zoomStr = text.Substring(0, colonIndex).Trim(' ');
                double zoom = 0.0f;
                if (Double.TryParse(zoomStr, style, culture, out zoom))
                {
                    algPts.ZoomLevel = zoom;
                }
                else
                {
                    outError = "parsing zoom number failed";
                    return null;
                }
                string pointStr = text.Substring(colonIndex+1);
                // Split keeps the spaces written by ToString; each piece is trimmed before
                // parsing. A trailing separator adds an empty piece, which changes the count.
                string[] numberTexts = pointStr.Split(new char[] { MUSectionDataModel.ITEM_SEPARATOR });
                if ((numberTexts != null) && ((numberTexts.Count() == 9) || (numberTexts.Count() == 2)))
                {
                    for (int i = 0; i < numberTexts.Count(); i++)
                    {
                        double importanceValue = 0.0;
                        if (Double.TryParse(numberTexts[i].Trim(' '), style, culture, out importanceValue))
                        {
                            algPts.AddImportance(i, importanceValue);
                        }
                        else
                        {
                            outError = "parsing importance number failed";
                            return null;
                        }

                    }
                }
                else
                {
                    outError = "impotrtance list != 5";
                    return null;
                }
            }
            else
            {
                outError = "can not find index of :";
            }


            return algPts;
        }
    }
}
