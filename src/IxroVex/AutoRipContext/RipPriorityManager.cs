/*
 * Scores ripping jobs with a numeric priority and picks the lowest-scoring running job to give way
 * when capacity is needed. A fixed table maps each priority type to a level: whole numbers rank
 * the job kind and small fractions act as bonuses, and since the bonuses sum to 0.555 they reorder
 * jobs within a kind but never lift one past the next kind. GetRunningItemPriority scores live
 * items and GetStartLevelPriority scores jobs about to start; the GetWorst methods compare live
 * scores against a ceiling and return the stream UID of the weakest eligible item, or an empty
 * string.
 */
using AutoRip;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    class RipPriorityManager
    {
        /// <summary>
        /// Default ceiling for the worst-item search; the highest score the table can produce is
        /// 5.555, so any eligible item falls below it.
        /// </summary>
        public static double MAXPRIO_LEVEL = 1000;

        public enum ePriorityType
        {
            manual,
            rectimer,
            wishhunting,
            automatic,
            play,
            user_triggerd,
            rec_mod,
            favorite_station,
            pinbar,
            none
        };

        protected class Priority
        {
            public double _dLevel = 0;
            public ePriorityType _type = ePriorityType.none;
            public bool _isTopPrio = false;

            public Priority() {}

            public Priority(ePriorityType type, double dLevel, bool isTopPrio)
            {
                _dLevel = dLevel;
                _type = type;
                _isTopPrio = isTopPrio;
            }
        }

        private enum eRippingType
        {
            manual,
            automatic,
            wishhunting
        }

        protected List<Priority> _prioritiesList = null;

        /// <summary>
        /// Levels 1 to 5 rank the job kinds, recording timers highest; 0.5, 0.05 and 0.005 are
        /// additive bonuses, and types absent here, such as pinbar and none, score 0.
        /// </summary>
        public RipPriorityManager()
        {
            _prioritiesList = new List<Priority>();
            _prioritiesList.Add(new Priority(ePriorityType.rectimer, 5, true));
            _prioritiesList.Add(new Priority(ePriorityType.play, 4, true));
            _prioritiesList.Add(new Priority(ePriorityType.manual, 3, true));
            _prioritiesList.Add(new Priority(ePriorityType.wishhunting, 2, true));
            _prioritiesList.Add(new Priority(ePriorityType.automatic, 1, true));

            _prioritiesList.Add(new Priority(ePriorityType.user_triggerd, 0.5, false));
            _prioritiesList.Add(new Priority(ePriorityType.rec_mod, 0.05, false));
            _prioritiesList.Add(new Priority(ePriorityType.favorite_station, 0.005, false));
        }

        private double GetPriorityLevel(ePriorityType type)
        {
            Priority pItem = _prioritiesList.FirstOrDefault(itm => itm._type == type);
            if (pItem != null)
                return pItem._dLevel;
            return 0;
        }

        /// <summary>
        /// The kind checks run in order, so an item flagged both manual and recording-timer scores
        /// 3, not 5. Example: an automatic item with a valid track on a favorite station scores 1 +
        /// 0.05 + 0.005 = 1.055; if it is also being listened to, it becomes max(4, 1.05) + 0.005 =
        /// 4.005.
        /// </summary>
        public double GetRunningItemPriority(RTRippingItem srv, bool isUserTriggered)
        {        
            double dPriority = 0;
            if (srv.IsManual) // manual ripping is high prio
            {
                dPriority = GetPriorityLevel(ePriorityType.manual);
            }            
            else if (srv.IsRecordingTimer)
            {
                dPriority = GetPriorityLevel(ePriorityType.rectimer);
            }
            else if (srv.IsAutomatic)
            {
                dPriority = GetPriorityLevel(ePriorityType.automatic);
            }
            else if (srv.IsWishHunting)
            {
                dPriority = GetPriorityLevel(ePriorityType.wishhunting); 
            }

            if (srv.HasValidTrack)
            {
                dPriority +=  GetPriorityLevel(ePriorityType.rec_mod); 
            }
            // Listening lifts the score to at least the play level and replaces any lower
            // kind-plus-track score, which is why the track bonus is added before this step and
            // the favorite and user bonuses after it.
            if (srv.IsListening) 
            {
                dPriority = Math.Max(GetPriorityLevel(ePriorityType.play), dPriority);
            }

            if (srv.IsFavorite)
            {
                dPriority +=  GetPriorityLevel(ePriorityType.favorite_station); 
            }

            if (isUserTriggered)
            {
                dPriority +=  GetPriorityLevel(ePriorityType.user_triggerd); 
            }
            return dPriority;
        }

        /// <summary>
        /// Example: a wish-hunting job on a favorite station started by the user scores 2 + 0.005 +
        /// 0.5 = 2.505.
        /// </summary>
        public double GetStartLevelPriority(ePriorityType type, bool isFav, bool isUserTriggered)
        {
            double dPriority = GetPriorityLevel(type);
            dPriority += isFav     ? GetPriorityLevel(ePriorityType.favorite_station) : 0;
            dPriority += isUserTriggered ? GetPriorityLevel(ePriorityType.user_triggerd)    : 0;

            return dPriority;
        }

        public string GetWorst_Automatic_RunningItem(List<RTRippingItem> listRunningItems)
        {
            return GetWorstRunningItem_By_RippingType(listRunningItems, eRippingType.automatic, MAXPRIO_LEVEL);
        }

        public string GetWorst_WishHunting_RunningItem(List<RTRippingItem> listRunningItems)
        {
            return GetWorstRunningItem_By_RippingType(listRunningItems, eRippingType.wishhunting, MAXPRIO_LEVEL);
        }

        public string GetWorst_Manual_RunningItem(List<RTRippingItem> listRunningItems)
        {
            return GetWorstRunningItem_By_RippingType(listRunningItems, eRippingType.manual, MAXPRIO_LEVEL);
        }


        /// <summary>
        /// Only items of the requested kind that are active and not just started are compared, and
        /// user-triggered bonuses are ignored. The strict less-than keeps the first item on ties,
        /// and an empty string comes back when nothing eligible scores below startLevel.
        /// </summary>
        private string GetWorstRunningItem_By_RippingType(List<RTRippingItem> listRunningItems, eRippingType rippingType, double startLevel)
        {
            string worstStreamUID = string.Empty;

            foreach(RTRippingItem itm in listRunningItems)
            {
                if ((rippingType == eRippingType.manual) && !itm.IsManual) {}
                else if ((rippingType == eRippingType.automatic) && !itm.IsAutomatic) {}
                else if ((rippingType == eRippingType.wishhunting) && !itm.IsWishHunting) {}
                else if ((itm.IsJustStarted) || (!itm.IsActive)) {}
                else
                {
                    double currkPrio = GetRunningItemPriority(itm, false); // user_triggered
                    if (currkPrio < startLevel)
                    {
                        startLevel = currkPrio;
                        worstStreamUID = itm.StreamItem.StreamUID;
                        
                    }
                }
            }       
            return  worstStreamUID;
        }

        /// <summary>
        /// Same search across all kinds; with onlyWma, items whose stream is not a Windows Media
        /// type are skipped. Passing a startLevel lets the caller look only for items weaker than a
        /// given score.
        /// </summary>
        public string GetWorstRunningItem(List<RTRippingItem> listRunningItems, double startLevel, bool onlyWma)
        {            
            string worstStreamUID = string.Empty;

            foreach (RTRippingItem itm in listRunningItems)
            {
                // skip manual or automatic rip, when we want to find a wma hunting server
                if (onlyWma && (itm.StreamItem.StreamType != eStreamType.StreamType_WindowsMedia) && (itm.StreamItem.StreamType != eStreamType.StreamType_WindowsMedia_Play))
                {
                    continue;
                }

                if ((itm.IsJustStarted) || (!itm.IsActive))
                {
                    continue;
                }

                double currkPrio = GetRunningItemPriority(itm, false); // user_triggered
                if (currkPrio < startLevel)
                {
                    startLevel = currkPrio;
                    worstStreamUID = itm.StreamItem.StreamUID;

                }
            }

            return worstStreamUID;
          }
    }
}
