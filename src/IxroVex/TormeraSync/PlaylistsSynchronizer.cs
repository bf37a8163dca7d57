/*
 * Gives the UI a playlist API on top of two sync collections held by the TormeraSync singleton:
 * playlist descriptions and their entries, linked by the playlist uuid stored in each entry's
 * PlaylistId. Initialize must run first; it stores the notifier and registers this object for
 * merge-finished and change callbacks on both collections. Any change to either collection queues
 * a refresh on the UI thread, and the end of an entries merge reports an account change. The edit
 * methods find playlists by uuid with a linear scan and pass the changes straight to the
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ManagedInterfaces;
using IxroVex.TormeraSync.GenericSync;
using IxroVex.TormeraSync.Engine;
using BelsaTra.Utils;
using BelsaTra.BaseServices.DebugUtils;

namespace IxroVex.TormeraSync
{
    public class PlaylistsSynchronizer : ISyncCollectionListener
    {
        /// <summary>
        /// Stays null until Initialize runs; a callback arriving before then would dereference
        /// null.
        /// </summary>
        private IPlaylistSynchronizerNotifier PlaylistSynchronizerNotifier = null;

        public void Initialize(IPlaylistSynchronizerNotifier notifier)
        {
            using (var trace = new ScopedTraceNET("PlaylistsSynchronizer.Initialize"))
            {
                this.PlaylistSynchronizerNotifier = notifier;
                TormeraSync.Instance().Playlists.SetMergeCollectionFinishedDelegate(new MergeCollectionFinishedDelegate(MergePlaylistsFinished));
                TormeraSync.Instance().PlaylistEntries.SetMergeCollectionFinishedDelegate(new MergeCollectionFinishedDelegate(MergePlaylistEntriesFinished));
                TormeraSync.Instance().Playlists.AddListener(this);
                TormeraSync.Instance().PlaylistEntries.AddListener(this);
            }
        }

        public void ItemListModified(ISyncCollection modifiedSyncCollection)
        {
            // Queued asynchronously, so the refresh runs later on the UI thread whichever thread
            // reported the change.
            UIDispatcher.BeginInvoke(() =>
            {
                RefreshPlaylists();
            });
        }

        private void RefreshPlaylists()
        {
            this.PlaylistSynchronizerNotifier.playlistSynchronizerRefresh();
        }

        /// <summary>
        /// Left empty: the account-change notice is sent only once the entries collection has
        /// finished merging.
        /// </summary>
        private void MergePlaylistsFinished()
        {
           
        }

        private void MergePlaylistEntriesFinished()
        {
            this.PlaylistSynchronizerNotifier.playlistSynchronizerAccountChanged();
        }

        public String AddNew(string newName, List<PlaylistEntry> trackList)
        {
            PlaylistDescription pld = new PlaylistDescription();
            pld.Name = newName;
            TormeraSync.Instance().Playlists.Add(pld);
            String uuid = pld.GetUUID();

            // Entries are tagged with the new uuid before they are added, so each one joins that
            // playlist's group; the caller's entry objects are changed in place.
            foreach (PlaylistEntry ple in trackList)
            {
                ple.PlaylistId = uuid;
            }

            // An empty track list skips the entries collection entirely.
            if (trackList.Count > 0)
                TormeraSync.Instance().PlaylistEntries.Add(trackList);

            return uuid;
        }

        public void Rename(String uuid, String newName)
        {

            // Only the first playlist with the given uuid is renamed; an unknown uuid changes
            // nothing.
            IEnumerable<PlaylistDescription> pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);
            foreach (PlaylistDescription o in pldlist)
            {
                if (o.GetUUID() == uuid)
                {
                    o.Name = newName;
                    TormeraSync.Instance().Playlists.Modified(o);
                    return;
                }
            }
        }

        public void Delete(String uuid)
        {
            IEnumerable<PlaylistDescription> pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);
            foreach (PlaylistDescription o in pldlist)
            {
                if (o.GetUUID() == uuid)
                {
                    // The playlist is removed first, then all the entries grouped under its uuid.
                    TormeraSync.Instance().Playlists.Remove(o);

                    //Get the tracklist
                    IEnumerable<PlaylistEntry> list = TormeraSync.Instance().PlaylistEntries.ItemsFromList(uuid);
                    TormeraSync.Instance().PlaylistEntries.Remove(list);
                    return;
                }
            }
        }

        /// <summary>
        /// targetIdx is first lowered by the number of selected playlists above it, since those
        /// leave their places; e.g. with five playlists, moving the first and third to index 4
        /// gives a corrected target of 2.
        /// </summary>
        public void movePlaylists(List<string> uuidLst, Int32 targetIdx)
        {
            int i = 0;

            // count selected playlist for movement above beacon

            IEnumerable<PlaylistDescription> pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);

            // Math.Min keeps ElementAt within the list when targetIdx lies beyond the last
            // playlist.
            for (int index = 0; index < Math.Min(targetIdx, pldlist.Count()); index++)
            {
                if (uuidLst.Contains(pldlist.ElementAt(index).GetUUID()))
                    i++;
            }

            // corrected target Index

            targetIdx -= i;

            // move playlists

            pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);

            // The count comes from the freshly read list on each pass; if some uuids match no
            // playlist, the loop simply ends.
            for (int index = 0; index < pldlist.Count(); index++)
            {
                String uuid = pldlist.ElementAt(index).GetUUID();
                if (uuidLst.Contains(uuid))
                {
                    // After a move down the positions shift, so the list is read again and the
                    // current index is checked again for the item that has just moved into it. Note
                    // that uuidLst is emptied by this method, so callers lose the list they passed in.
                    TormeraSync.Instance().Playlists.MoveItem(index, targetIdx, String.Empty);
                    uuidLst.Remove(uuid);
                    pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);
                    if (index < targetIdx)
                        index--;
                }
                // Stops as soon as every requested uuid has been moved.
                if (uuidLst.Count == 0)
                    return;
            }
        }
      
        public System.Collections.Generic.IEnumerable<PlaylistDescription> Refresh()
        {
            return TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);
        }

        /// <summary>
        /// Counts by enumerating the whole list; an empty collection gives 0.
        /// </summary>
        public Int32 CountLists()
        {
            Int32 cnt = 0;

            IEnumerable<PlaylistDescription> pldlist = TormeraSync.Instance().Playlists.ItemsFromList(String.Empty);
            foreach (PlaylistDescription o in pldlist)
            {
                cnt++;
            }
            return cnt;
        }

        public System.Collections.Generic.IEnumerable<PlaylistEntry> GetTrackList(String uuid)
        {
            // The uuid is the group key, so this returns that playlist's entries.
            return TormeraSync.Instance().PlaylistEntries.ItemsFromList(uuid);
        }

        public void InsertTracks(IEnumerable<PlaylistEntry> trackList, int position)
        {
            // The position is passed unchanged to the entries collection's Insert.
            TormeraSync.Instance().PlaylistEntries.Insert(trackList, position);
        }

        public void AppendTracks(IEnumerable<PlaylistEntry> trackList)
        {
            TormeraSync.Instance().PlaylistEntries.Add(trackList);
        }

        public void RemoveTracks(IEnumerable<PlaylistEntry> trackList)
        {
            TormeraSync.Instance().PlaylistEntries.Remove(trackList);
        }

        public void SaveModifiedTracks(IEnumerable<PlaylistEntry> trackList)
        {
            // Hands entries that were already edited to the collection so that they are recorded
            // as changed.
            TormeraSync.Instance().PlaylistEntries.Modified(trackList);
        }
    }
}
