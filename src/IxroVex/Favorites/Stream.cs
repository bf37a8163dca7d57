/*
 * Wraps a backend stream list entry as a favourite item for binding. Most properties read straight
 * through to the wrapped entry. The logo and flag images are created from the entry's URLs and
 * replaced when SetStream swaps in a new entry.
 */
using ManagedInterfaces;
using jData.broadcast.radio;
using IxroVex.RipStatus;
using IxroVex.JukeBox;
using System.IO;
using IxroVex.Utils;

namespace IxroVex.Favorites
{
	public class Stream : BindableObject, IFavoriteItem
	{
		private StreamListItemNonNav streamListItem;

		private Utils.CachedServerImage stationLogo;
		private Utils.CachedServerImage stationCountryFlag;

		/// <summary>
		/// Both images are built immediately from the stream's logo and flag values.
		/// </summary>
		public Stream(StreamListItemNonNav streamListItem)
		{
			this.streamListItem = streamListItem;
			this.stationLogo = new Utils.CachedServerImage(streamListItem.stream.logo);
			this.stationCountryFlag = new Utils.CachedServerImage(streamListItem.stream.flag);
		}

		public int ItemId
		{
			get { return this.streamListItem.itemID; }
		}

		public string Uid
		{
			get
			{
				return this.streamListItem.stream.streamUID;
			}
		}

		public string Name
		{
			get
			{
				return this.streamListItem.stream.name;
			}
		}

		public Utils.CachedServerImage StationLogo
		{
			get
			{
				return stationLogo;
			}

			set
			{
				SetAndNotify(ref stationLogo, value, "StationLogo");
			}
		}

		public Utils.CachedServerImage StationCountryFlag
		{
			get
			{
				return stationCountryFlag;
			}

			set
			{
				SetAndNotify(ref stationCountryFlag, value, "StationCountryFlag");
			}
		}

		public int Bitrate
		{
			get
			{
				return this.streamListItem.stream.bitrate;
			}
		}

		public string DisplayedStreamType
		{
			get
			{
				return this.streamListItem.stream.streamDisplayType;
			}
		}

		public bool PerfectCut
		{
			get
			{
				// A numeric backend flag: any non-zero value counts as true. The same rule applies
				// to isSimulcast below.
				return this.streamListItem.stream.perfectCuts != 0;
			}
		}

		public bool IsBroadcastStation
		{
			get
			{
				return this.streamListItem.stream.isSimulcast != 0;
			}
		}

		/// <summary>
		/// Swaps the wrapped entry and raises change notifications for the derived read-through
		/// properties. Uid and ItemId are not notified. The images are replaced through their
		/// setters, which notify through SetAndNotify.
		/// </summary>
		internal void SetStream(StreamListItemNonNav streamListItem)
		{
			this.streamListItem = streamListItem;

			Notify("Name");
			Notify("Bitrate");
			Notify("DisplayedStreamType");
			Notify("PerfectCut");
			Notify("IsBroadcastStation");

			StationLogo = new Utils.CachedServerImage(streamListItem.stream.logo);
			StationCountryFlag = new Utils.CachedServerImage(streamListItem.stream.flag);
		}
	}
}
