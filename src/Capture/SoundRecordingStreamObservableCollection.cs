/*
 * Wraps an observable collection of streams so each access takes a private lock, letting callers
 * add, look up, count and query streams. Removal is passed to the UI dispatcher and locks there,
 * while the other operations lock on the calling thread. The quality queries summarize all
 * streams: whether any has too low a volume, or whether all have received no data.
 */
using System;
using System.Linq;

using System.Collections.ObjectModel;

namespace Capture
{
    public class SoundRecordingStreamObservableCollection : ObservableCollection<SoundRecordingStream>
    {
        #region Thread Safe Code

        public void AddSafe( SoundRecordingStream stream )
        {
            lock (thisLock)
            {
                Add( stream );
            }
        }

        public void RemoveSafe( SoundRecordingStream stream )
        {
            BelsaTra.Utils.UIDispatcher.Invoke( delegate
            {
                lock (thisLock)
                {
                    Remove( stream );
                }
            } );
        }

        public SoundRecordingStream GetSafe( int streamId )
        {
            lock (thisLock)
            {
                // Returns the first stream whose Id matches, or null; with duplicate ids only the
                // earliest added is returned.
                return this.FirstOrDefault( ( stream ) => stream.Id == streamId );
            }
        }

        public SoundRecordingStream GetTheOnlyOneSafe()
        { 
            lock (thisLock)
            {
                // Returns null both for an empty collection and for two or more streams.
                if (Count == 1)
                {
                    return this[0];
                }

                return null;
            }
        }

        public int CountSafe
        { 
            get
            {
                lock (thisLock)
                {
                    return Count;
                }
            }
        }

        public void ClearSafe()
        { 
            lock (thisLock)
            {
                Clear();
            }
        }

        public bool HasAnyVolumeLevelTooLow()
        {
            lock (thisLock)
            {
                return this.Any( (stream) => stream.DataQuality == ESoundRecordingDataQuality.VolumeLevelTooLow );
            }
        }

        public bool HaveAllNoDataReceived()
        { 
            lock (thisLock)
            {
                // All returns true on an empty collection.
                return this.All( (stream) => stream.DataQuality == ESoundRecordingDataQuality.NoDataReceived );
            }
        }

        public int CountAttached
        {
            get
            {
                lock (thisLock)
                {
                    // Counts the streams whose Id is not -1.
                    return this.Count( ( stream ) => stream.IsAttached() );
                }
            }
        }

        #endregion
        /// <summary>
        /// Lock object shared by every Safe member; the collection's own methods, called directly,
        /// do not take it.
        /// </summary>
        private object thisLock = new object();
    }
}
