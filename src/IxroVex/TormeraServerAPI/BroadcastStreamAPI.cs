/*
 * Reports stream ripping progress to the server's broadcaststream functionality: connection
 * success, end and failure, tag changes and track cut boundaries. Every path embeds the
 * URL-encoded stream UID. Most reports post a parameter dictionary through the private Post
 * helpers, while the connection-failed report posts a NameValueCollection. Text taken from the
 * stream is re-encoded from code page 1252 bytes to Base64, and track positions go out as a nested
 * dictionary built by BuildPositionJSONStructure. The factories return the request unsent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using AutoRip;

namespace IxroVex.TormeraServerAPI
{
	public class BroadcastStreamAPI : TormeraServerBaseAPI
	{
		static string FUNCTIONALITY = "broadcaststream";

		private BroadcastStreamAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{ }

		/// <summary>
		/// An empty collection is passed as the query parameters; the stream UID is URL-encoded
		/// into the path.
		/// </summary>
		public static BroadcastStreamAPI GetMirrors(string streamUID)
		{
			var queryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
			return new BroadcastStreamAPI(GET(FUNCTIONALITY, string.Format("broadcaststream/{0}/mirrors", System.Web.HttpUtility.UrlEncode(streamUID)), null, queryParams));
		}

		/// <summary>
		/// The two overloads pick the base POST helper by parameter shape. One takes a
		/// NameValueCollection; the other takes a dictionary of values, which can hold nested
		/// dictionaries such as the position.
		/// </summary>
		private static BroadcastStreamAPI Post(string url, NameValueCollection queryParams)
		{
			return new BroadcastStreamAPI(POST_WithNameValueCollection(FUNCTIONALITY,url,queryParams));
		}

		private static BroadcastStreamAPI Post(string url, Dictionary<string, object> postParams)
		{
			return new BroadcastStreamAPI(POST(FUNCTIONALITY,url,postParams, false));
		}

		public static BroadcastStreamAPI RippingConnectionSucceeded(string streamUID, string mirrorUrl, string icyHeader, long timeStamp, string target, int requestNumber = 0)
		{
            var postParams = new Dictionary<string, object>();
			postParams.Add("mirrorUrl", mirrorUrl);
			// The ICY header is sent as Base64 of its code page 1252 bytes, and the timestamp goes
			// through getTimestampExpectedFormat.
			postParams.Add("header", ConvertStringDecodedFromCp1252ToBase64(icyHeader));
			postParams.Add("target", target);
			postParams.Add("timestamp", getTimestampExpectedFormat(timeStamp));
			postParams.Add("requestNumber", requestNumber);

			return Post(string.Format("broadcaststream/{0}/connectionsucceeded", System.Web.HttpUtility.UrlEncode(streamUID)), postParams);
		}

		public static BroadcastStreamAPI RippingConnectionEnded(string streamUID, string reason, string mirrorUrl, int requestNumber)
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("reason", reason);
			postParams.Add("mirrorUrl", mirrorUrl);
			postParams.Add("requestNumber", requestNumber);
			return Post(string.Format("broadcaststream/{0}/connectionended", System.Web.HttpUtility.UrlEncode(streamUID)), postParams);
		}

		/// <summary>
		/// mirrorUrl is URL-encoded before it enters the collection, and the reason text goes out
		/// under the key httpStatus.
		/// </summary>
		public static BroadcastStreamAPI RippingConnectionFailed(string streamUID, string mirrorUrl, string reason)
		{
			var queryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
			queryParams.Add("mirrorUrl", System.Web.HttpUtility.UrlEncode(mirrorUrl));
			queryParams.Add("httpStatus", reason);
			return Post(string.Format("broadcaststream/{0}/connectionfailed", System.Web.HttpUtility.UrlEncode(streamUID)), queryParams);
		}

		public static BroadcastStreamAPI ShoutcastTagChanged(string streamUID, string plainTagString, Broadcast_TrackPosition pos, int requestNumber)
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("fullTagstring", ConvertStringDecodedFromCp1252ToBase64(plainTagString));
			postParams.Add("position", BuildPositionJSONStructure(pos));
			postParams.Add("requestNumber", requestNumber);

			return Post(string.Format("broadcaststream/{0}/tagschanged", System.Web.HttpUtility.UrlEncode(streamUID)), postParams);
		}

		/// <summary>
		/// TrackCutBegin and TrackCutEnd share the body from BuildTrackCut_Begin_End and differ
		/// only in their path; requestNumber is added after the shared fields.
		/// </summary>
		public static BroadcastStreamAPI TrackCutBegin(string streamUID, Broadcast_TrackPosition pos, string songId, string quality, int silenceQualityThresholdLevel, int requestNumber)
		{
			var postParams = BuildTrackCut_Begin_End(streamUID, pos, songId, quality, silenceQualityThresholdLevel);
			postParams.Add("requestNumber", requestNumber);
			return Post(string.Format("broadcaststream/{0}/trackcutbegin", System.Web.HttpUtility.UrlEncode(streamUID)), postParams);
		}

		public static BroadcastStreamAPI TrackCutEnd(string streamUID, Broadcast_TrackPosition pos, string songId, string quality, int silenceQualityThresholdLevel, int requestNumber)
		{
			var postParams = BuildTrackCut_Begin_End(streamUID, pos, songId, quality, silenceQualityThresholdLevel);
			postParams.Add("requestNumber", requestNumber);
			return Post(string.Format("broadcaststream/{0}/trackcutend", System.Web.HttpUtility.UrlEncode(streamUID)), postParams);
		}

		private static Dictionary<string, object> BuildTrackCut_Begin_End(string streamUID, Broadcast_TrackPosition pos, string songId, string quality, int silenceQualityThresholdLevel)
		{
			var postParams = new Dictionary<string, object>();
			// The stream UID is sent in the body as well as in the path.
			postParams.Add("streamUID", streamUID);
			postParams.Add("songID", songId);
			postParams.Add("quality", quality);
			postParams.Add("silenceQualityThresholdLevel", silenceQualityThresholdLevel);
			postParams.Add("position", BuildPositionJSONStructure(pos));
			return postParams;
		}

		 /// <summary>
		 /// sequenceOffset and bytecount are sent as strings, so a bytecount of 4096 becomes
		 /// "4096", while characteristicSequence keeps its own type.
		 /// </summary>
		 private static Dictionary<string, object> BuildPositionJSONStructure(Broadcast_TrackPosition pos)
		{
			var positionData = new Dictionary<string, object>();
			positionData.Add("characteristicSequence", pos.characteristicSequence);
			positionData.Add("sequenceOffset", string.Format("{0}", pos.sequenceOffset));
			positionData.Add("bytecount", pos.bytecount.ToString());
			positionData.Add("timestamp", getTimestampExpectedFormat(pos.time));
			return positionData;
		}

		/// <summary>
		/// Each character maps to one code page 1252 byte before Base64 encoding; for example, "Aé"
		/// gives bytes 0x41 0xE9 and then "Qek=".
		/// </summary>
		private static string ConvertStringDecodedFromCp1252ToBase64(string text)
		{
			var bytes = Encoding.GetEncoding(1252).GetBytes(text);
			return Convert.ToBase64String(bytes);
		}
	}
}
