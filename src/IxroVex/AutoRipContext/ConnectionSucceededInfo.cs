/*
 * Data holder for a successful stream connection, filled either by the constructor or field by
 * field.
 */
namespace IxroVex.AutoRipContext
{
	public class ConnectionSucceededInfo
	{
		public string streamUId;
		public string mirrorUrl;
		public string icyHeader;
		public long timeStamp;
		/// <summary>
		/// Stays false when the parameterless constructor is used.
		/// </summary>
		public bool isWishHuntingConnection = false;

		public ConnectionSucceededInfo()
		{
		}

		public ConnectionSucceededInfo(string streamUId, string mirrorUrl, string icyHeader, long timeStamp, bool isWishHunting)
		{
			this.streamUId = streamUId;
			this.mirrorUrl = mirrorUrl;
			this.icyHeader = icyHeader;
			this.timeStamp = timeStamp;
			this.isWishHuntingConnection = isWishHunting;
		}
	}
}
