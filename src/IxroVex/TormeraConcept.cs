/*
 * Tracks the user's current focus as one of several concept kinds, plus a most-recently-used list
 * of artist names. Both are static and share one lock. Setting an artist concept moves its name to
 * the front of the list, removes case-insensitive duplicates and trims the list to twenty entries.
 * The list is read from CommonConfig on first use, and nothing goes back to the config until save
 * copies the concept type, value and list into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using ManagedConfig;

namespace IxroVex
{
    /// <summary>
    /// What the user is currently focused on (an artist, station, compilation, genre or special
    /// search). The current concept and the recently used artists are kept in CommonConfig.
    /// </summary>
    public abstract class TormeraConcept
    {
        private const int MaxLastUsedArtists = 20;
        /// <summary>
        /// Separates names in the stored list; empty pieces are dropped when the list is read back.
        /// </summary>
        private const char ArtistSeparator = '\n';

        private static readonly object conceptLock = new object();
        /// <summary>
        /// Null means no concept; save then stores type -1 and an empty value.
        /// </summary>
        private static TormeraConcept currentConcept = null;
        private static List<string> lastUsedArtistsList = null;

        protected TormeraConcept(ConceptTypes conceptType, string value)
        {
            ConceptType = conceptType;
            // A null value becomes empty, so Value is never null.
            Value = value ?? string.Empty;
        }

        public ConceptTypes ConceptType { get; private set; }

        /// <summary>
        /// The text that identifies the concept (name or uid), as stored in the config.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Most recently used first.
        /// </summary>
        public static IEnumerable<string> lastUsedArtists
        {
            get
            {
                lock (conceptLock)
                {
                    // Returns a copy, so callers cannot change the shared list and may enumerate
                    // it outside the lock.
                    return getLastUsedArtistsList().ToList();
                }
            }
        }

        public static void setNewTormeraConcept(TormeraConcept concept)
        {
            // A null concept is ignored and the current one stays; resetCurrentTormeraConcept is
            // the way to clear it.
            if (concept == null)
                return;

            lock (conceptLock)
            {
                currentConcept = concept;
                TormeraConcept_Artist artist = concept as TormeraConcept_Artist;
                // Only artist concepts with a name update the list. With [B, a, C], choosing A
                // gives [A, B, C], because the lower-case a is removed as a duplicate.
                if (artist != null && !string.IsNullOrEmpty(artist.ArtistName))
                {
                    List<string> list = getLastUsedArtistsList();
                    list.RemoveAll(a => string.Equals(a, artist.ArtistName, StringComparison.OrdinalIgnoreCase));
                    list.Insert(0, artist.ArtistName);
                    // Keeps at most 20 names by dropping the oldest from the tail.
                    if (list.Count > MaxLastUsedArtists)
                        list.RemoveRange(MaxLastUsedArtists, list.Count - MaxLastUsedArtists);
                }
            }
        }

        public static void resetCurrentTormeraConcept()
        {
            lock (conceptLock)
            {
                // Clears only the concept; the recent-artists list stays.
                currentConcept = null;
            }
        }

        /// <summary>
        /// Writes the current concept and the recently used artists to CommonConfig.
        /// </summary>
        public static void save()
        {
            lock (conceptLock)
            {
                CommonConfig config = CommonConfig.Instance;
                config.TormeraConcept_Type = currentConcept != null ? (int)currentConcept.ConceptType : -1;
                config.TormeraConcept_Value = currentConcept != null ? currentConcept.Value : string.Empty;
                // Reading the list here loads it from the config if it was never touched, so an
                // unchanged list is written back as it was read.
                config.LastUsedArtists = string.Join(ArtistSeparator.ToString(), getLastUsedArtistsList());
            }
        }

        private static List<string> getLastUsedArtistsList()
        {
            // The list is loaded once and cached; later changes to the config value are not read
            // again.
            if (lastUsedArtistsList == null)
            {
                string stored = CommonConfig.Instance.LastUsedArtists ?? string.Empty;
                lastUsedArtistsList = stored.Split(new[] { ArtistSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return lastUsedArtistsList;
        }
    }

    public class TormeraConcept_Artist : TormeraConcept
    {
        /// <summary>
        /// The value is the artist name, so save stores the name and not the uid.
        /// </summary>
        public TormeraConcept_Artist(string artistName, string artistUid)
            : base(ConceptTypes.Artist, artistName)
        {
            ArtistName = artistName;
            ArtistUid = artistUid;
        }

        public string ArtistName { get; private set; }
        public string ArtistUid { get; private set; }
    }

    public class TormeraConcept_RadioStation : TormeraConcept
    {
        /// <summary>
        /// Station concepts store the station uid as their value.
        /// </summary>
        public TormeraConcept_RadioStation(RadioStationProposal proposal)
            : base(ConceptTypes.RadioStation, proposal.StationUId)
        {
        }

        public TormeraConcept_RadioStation(IxroVex.AutoRipContext.RTStreamItem streamItem)
            : base(ConceptTypes.RadioStation, streamItem.StationUID)
        {
        }
    }

    public class TormeraConcept_Compilation : TormeraConcept
    {
        public TormeraConcept_Compilation(CompilationProposal proposal)
            : base(ConceptTypes.Compilation, proposal.CompilationUid)
        {
        }
    }

    public class TormeraConcept_Genre : TormeraConcept
    {
        /// <summary>
        /// The value stored for a genre is its uid.
        /// </summary>
        public TormeraConcept_Genre(string name, string uid)
            : base(ConceptTypes.Genre, uid)
        {
        }
    }

    public class TormeraConcept_SearchSpecial : TormeraConcept
    {
        /// <summary>
        /// The value is the proposal's ToString text.
        /// </summary>
        public TormeraConcept_SearchSpecial(SearchProposals specialProposal)
            : base(ConceptTypes.OtherUncoupled, specialProposal.ToString())
        {
        }
    }
}
