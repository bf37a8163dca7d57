/*
 * Represents one station entry in a named favourites list, with an id built from the station id,
 * the uber id and the list name. A change-tracking pair, Modified and IsNew, is kept in step: a
 * station counts as new until a positive Modified value is set, and any change to its sort index
 * makes it new again. Two stations are equal when their ids match, ignoring case.
 */
using System;

using BelsaTra.Utils;

namespace IxroVex.Favorites
{
    public class FavoriteStation : AutoRip.FavoriteStationInterface, IEquatable<AutoRip.FavoriteStationInterface>
    {
        /// <summary>
        /// Joins the two ids and the MD5 hash of the name with hyphens. For example, stationId 12
        /// and uberId 3 give "12-3-" followed by the hash. The same station in a different list
        /// therefore gets a different id.
        /// </summary>
        public static string CreateId(long stationId, long uberId, string name)
        {
            return string.Format("{0}-{1}-{2}", stationId.ToString(), uberId.ToString(), GenUtils.CalculateMD5Hash(name));
        }

        private readonly string id;
        private double modified;
        private readonly int stationId;
        private readonly int uberId;
        private readonly string listName;
        private int index;
        private bool isNew;

        public FavoriteStation(int stationId, int uberId, string listName, int sortIndex)
        {
            // Only the exact value -1 is rejected here; zero and other negative ids pass.
            if (stationId == -1)
            {
                throw new ArgumentException("The station id must be a positive number!");
            }

            this.stationId = stationId;
            this.uberId = uberId;
            this.listName = listName;
            id = CreateId(stationId, uberId, listName);

            // Modified starts at -1, and isNew starts true to match the rule in the Modified
            // setter that values of zero or less mean new.
            modified = -1;
            isNew = true;
            IsMarkedToDelete = false;
            // This goes through the property setter, but Modified is already -1 at this point, so
            // IsNew stays true either way.
            this.sortIndex = sortIndex;
        }

        public FavoriteStation(string id, int stationId, int uberId, string listName, int sortIndex)
        {
            this.id = id;
            this.stationId = stationId;
            this.uberId = uberId;
            this.listName = listName;
            modified = -1;
            isNew = true;
            // This constructor has no -1 check. Instead, a station whose station id and uber id
            // are both -1 starts marked for deletion.
            IsMarkedToDelete = stationId == -1 && uberId == -1;
            this.sortIndex = sortIndex;
        }

        public string Id
        {
            get { return id; }
        }

        public double Modified
        {
            get { return modified; }
            // IsNew is recomputed only when the value actually changes. For example, setting 1500
            // clears IsNew, and setting -1 or 0 later makes the station new again.
            set
            {
                if (modified != value)
                {
                    modified = value;
                    isNew = value <= 0;
                }
            }
        }

        public int StationId
        {
            get { return stationId; }
        }

        public int UberId
        {
            get { return uberId; }
        }

        public bool IsMarkedToDelete { get; set; }

        public string ListName
        {
            get { return listName; }
        }

        /// <summary>
        /// Changing the index resets Modified to -1, which marks the station as new. For example, a
        /// station with Modified 1500 moved from index 2 to index 4 ends with Modified -1 and IsNew
        /// true. Setting the same index again changes nothing.
        /// </summary>
        public int sortIndex
        {
            get
            {
                return index;
            }
            set
            {
                if (index != value)
                {
                    index = value;
                    Modified = -1;
                }
            }
        }

        public bool IsNew
        {
            get { return isNew; }
        }

        /// <summary>
        /// Ids are compared ignoring case. A null argument throws NullReferenceException instead of
        /// returning false.
        /// </summary>
        public virtual bool Equals(AutoRip.FavoriteStationInterface obj)
        {
            if (obj == null)
            {
                throw new NullReferenceException();
            }

            if (string.Compare(Id, obj.Id, true) == 0)
            {
                return true;
            }

			return false;
        }
    }
}
