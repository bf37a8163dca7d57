/*
 * Hands out stream items one at a time from a source list, acting as a forward-only cursor.
 * InitSource replaces the list and rewinds, while setting SourceList alone keeps the current
 * position.
 */
using AutoRip;
using System;
using System.Collections.Generic;
using System.Linq;
namespace IxroVex.AutoRipContext
{
    public class RipServerPickupMechanism
    {
        protected List<RTStreamItem> _sourceList = null;

        protected int currentIndex = 0;

        public RipServerPickupMechanism()
        {
            _sourceList = new List<RTStreamItem>();
        }

        public List<RTStreamItem> SourceList
        {
            set { _sourceList = value; }
        }

        public void InitSource(List<RTStreamItem> src)
        {
            SourceList = src;
            currentIndex = 0;
        }

        public void ResetIndex()
        {
            currentIndex = 0;
        }

        /// <summary>
        /// Returns null once the cursor has passed the end or when no list is set; ResetIndex or
        /// InitSource is needed to read from the start again.
        /// </summary>
        public RTStreamItem GetNext()
        {
            RTStreamItem nextItem = null;
            if (_sourceList != null)
            {
                //get next item
                if (currentIndex < _sourceList.Count)
                {
                    nextItem = _sourceList[currentIndex];

                    currentIndex++;
                }
            }
            return nextItem;
        }
    }
}
