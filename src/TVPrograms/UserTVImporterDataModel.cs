/*
 * Bindable progress state for importing a UserTVCollection: the current item and its 1-based
 * position, counts of added and failed stations, and an ImportState with boolean views of it.
 * Assigning a different collection resets all progress to its starting values.
 */
using ManagedInterfaces;

namespace TVPrograms
{
    public class UserTVImporterDataModel : BindableObject
    {
        public enum ImportState
        {
            NotStarted,
            Importing,
            Finished,
            CancelledByUser
        }

        #region private fields
        private UserTVCollection userTVCollection = new UserTVCollection();
        private UserTVCollection.UserTVItem currentItem;
        private int stationsAdded;
        private int stationsFailed;
        private ImportState state;
        #endregion private fields

        public UserTVCollection UserTVCollection
        {
            // A null field yields a fresh empty collection on each read without storing it;
            // CurrentItemNumber reads the field directly.
            get { return userTVCollection ?? new UserTVCollection(); }
            set
            {
                // Reset runs only when SetAndNotify reports true for the assignment.
                if (SetAndNotify(ref userTVCollection, value, nameof(UserTVCollection))) Reset();
            }
        }

        public UserTVCollection.UserTVItem CurrentItem
        {
            get { return currentItem; }
            set { SetAndNotify(ref currentItem, value, nameof(CurrentItem), nameof(CurrentItemNumber)); }
        }

        /// <summary>
        /// IndexOf returns -1 for a null or unknown item, giving 0; the first item gives 1.
        /// </summary>
        public int CurrentItemNumber => userTVCollection.Items.IndexOf(currentItem) + 1;

        public int StationsAdded
        {
            get { return stationsAdded; }
            set { SetAndNotify(ref stationsAdded, value, nameof(StationsAdded)); }
        }

        public int StationsFailed
        {
            get { return stationsFailed; }
            set { SetAndNotify(ref stationsFailed, value, nameof(StationsFailed)); }
        }

        public ImportState State
        {
            get { return state; }
            set {
                // Changing State also notifies the three boolean views derived from it.
                SetAndNotify(ref state, value, nameof(State),
                    nameof(IsImporting),
                    nameof(IsFinished),
                    nameof(IsCancelled));
            }
        }

        public bool IsImporting => state == ImportState.Importing;
        public bool IsFinished => state == ImportState.Finished;
        public bool IsCancelled => state == ImportState.CancelledByUser;

        /// <summary>
        /// Goes through the properties so that each cleared value raises its own notification.
        /// </summary>
        private void Reset()
        {
            CurrentItem = null;
            StationsAdded = StationsFailed = 0;
            State = ImportState.NotStarted;
        }
    }
}
