/*
 * Defines wishes for an artist, an artist's album and a compilation. Constructors turn null names
 * into empty strings. Each compareArtistAndTitle override matches only a wish of its own concrete
 * type and compares lowered invariant text. toLog prefixes the wish kind to the base log text.
 */
using System;
using System.Collections.Generic;
using jData.media;

namespace Wishlist
{
	public class ArtistWish : BaseWish
	{
		public ArtistWish(string wishUid, string name)
			: base(wishUid)
		{
			// Null becomes empty, so ToLowerInvariant in the comparison never runs on null.
			Artist = name ?? string.Empty;
		}


		protected override bool compareArtistAndTitle(BaseWish otherWish)
		{
			if (otherWish is ArtistWish artistWish)
			{
				// For example, "Queen" and "QUEEN" both lower to "queen" and match, but an
				// ArtistAlbumWish with the same artist never matches.
				return Artist.ToLowerInvariant() == artistWish.Artist.ToLowerInvariant();
			}
			else return false;
		}

		public override string toLog()
		{
			return $"artist wish [artist = '{Artist}']" + base.toLog();
		}

		public override string getNameForNewWishlistCreatedFromThisWish()
		{
			return Artist;
		}
	}

	public abstract class AlbumWish : BaseWish
	{
		/// <summary>
		/// These are set only by constructors that take a track list or UID; otherwise they stay
		/// null or false.
		/// </summary>
		protected List<TrackWish> tracks = null;
		protected bool isCompilation = false;
		protected string albumOrCompilationUId = null;

		protected AlbumWish(string wishUid) : base(wishUid)
		{
		}

		public string Title { get; protected set; }				// Альбома или компиляции

		public override string getNameForNewWishlistCreatedFromThisWish()
		{
			return Title;
		}
	}

	public class ArtistAlbumWish : AlbumWish
	{
		public ArtistAlbumWish(string wishUid, string artist, string title, List<TrackWish> tracks, string albumUId) : base(wishUid)
		{
			Artist = artist ?? string.Empty;
			Title = title ?? string.Empty;
			this.tracks = tracks;
			albumOrCompilationUId = albumUId;
		}

		public ArtistAlbumWish(string wishUid, string artist, string title) : base(wishUid)
		{
			Artist = artist ?? string.Empty;
			Title = title ?? string.Empty;
		}

		/// <summary>
		/// The album's UID is reused as the wish UID.
		/// </summary>
		public ArtistAlbumWish(Album albumData) : base(albumData.albumUID)
		{
			Artist = albumData.albumArtist ?? string.Empty;
			Title = albumData.name ?? string.Empty;
		}
		
		protected override bool compareArtistAndTitle(BaseWish otherWish)
		{
			if (otherWish is ArtistAlbumWish artistAlbumWish)
			{
				// Both artist and title must match.
				return Artist.ToLowerInvariant() == artistAlbumWish.Artist.ToLowerInvariant() &&
					   Title.ToLowerInvariant() == artistAlbumWish.Title.ToLowerInvariant();
			}
			else return false;
		}

		public override string toLog()
		{
			return $"artist album wish [artist = '{Artist}'][album = '{Title}']" + base.toLog();
		}
	}

	public class CompilationWish : AlbumWish
	{
		public CompilationWish(string wishUid, string title, List<TrackWish> tracks, string compilationUId) : base(wishUid)
		{
			// A compilation has no artist, so matching below uses the title alone.
			Artist = string.Empty;
			Title = title ?? string.Empty;
			this.tracks = tracks;
			isCompilation = true;
			albumOrCompilationUId = compilationUId;
		}

		public CompilationWish(string wishUid, string title) : base(wishUid)
		{
			Artist = string.Empty;
			Title = title ?? string.Empty;

			isCompilation = true;
		}

		protected override bool compareArtistAndTitle(BaseWish otherWish)
		{
			if (otherWish is CompilationWish compilationWish)
			{
				return Title.ToLowerInvariant() == compilationWish.Title.ToLowerInvariant();
			}
			else return false;
		}

		public override string toLog()
		{
			return $"compilation wish [album = '{Title}']" + base.toLog();
		}
	}
}
