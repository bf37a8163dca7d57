/*
 * Sends broadcast-stream notifications to the server on one background worker thread, grouped per
 * stream. Each public Notify method builds a BroadcastStreamAPI call and queues it under its
 * stream UID; the first queued call starts the thread. The worker visits streams round-robin and
 * sends each stream's calls in request-number order. A stream reported as stopped is dropped only
 * once its queue has drained. Stop sets a flag and joins the thread.
 */
using System.Collections.Generic;
using System.Threading;

using AutoRip;
using IxroVex.TormeraServerAPI;
using System.Linq;

namespace IxroVex.AutoRipContext
{
	public class BroadcastAPINotificationThread
	{
		Worker workerObject = null;
		Thread workerThread = null;

		private List<string> stoppedStreams = null;

		public BroadcastAPINotificationThread()
		{
			workerObject = new Worker();
		}

		public void NotifyStreamStopped(string streamUID)
		{
			// Does not start the worker; the stream is only marked, and it leaves the cache after
			// its remaining requests are sent.
			workerObject.StreamStopped(streamUID);
		}

		public void Stop()
		{
			if (workerObject != null)
				workerObject.RequestStop();

			// Join waits for the current stream's queue to drain, because the stop flag is read
			// only at the top of the outer loop.
			if (workerThread != null)
				workerThread.Join();
		}

		protected void Notify(BroadcastStreamAPI o, string streamUid, int requestNumber, eRequestType req)
		{
			// The thread is created on the first queued call and reused afterward.
			if (workerThread == null)
			{
				workerThread = new Thread(workerObject.DoWork);
				workerThread.Start();
			}

			workerObject.QueueRequest(o, streamUid, requestNumber, req);
		}

		public void NotifyBroadcastTagChanged(string streamUId, string plainTagstring, Broadcast_TrackPosition pos, int requestNumber)
		{
			var tagChangedCall = BroadcastStreamAPI.ShoutcastTagChanged(streamUId, plainTagstring, pos, requestNumber);
			Notify(tagChangedCall, streamUId, requestNumber, eRequestType.tags_changed);
		}

		public void NotifyBroadcastStreamConnectionSucceeded(string streamUId, string mirrorUrl, string icyHeader, long timeStamp, int requestNumber)
		{
			var connSucceededCall = BroadcastStreamAPI.RippingConnectionSucceeded(streamUId, mirrorUrl, icyHeader, timeStamp, string.Empty, requestNumber);
			Notify(connSucceededCall, streamUId, requestNumber, eRequestType.connection_succeeded);
		}

		public void NotifyBroadcastStreamConnectionEnded(string streamUId, string reason, string mirrorUrl, int requestNumber)
		{
			var connEndCall = BroadcastStreamAPI.RippingConnectionEnded(streamUId, reason, mirrorUrl, requestNumber);
			Notify(connEndCall, streamUId, requestNumber, eRequestType.connection_ended);
		}

		public void NotifyBroadcastStreamConnectionFailed(string streamUId, string mirrorUrl, string reason, int requestNumber)
		{
			var connFailedCall = BroadcastStreamAPI.RippingConnectionFailed(streamUId, mirrorUrl, reason);
			// requestNumber is not passed to this API call, but it still orders the call within
			// the stream's queue.
			Notify(connFailedCall, streamUId, requestNumber, eRequestType.connection_failed);
		}

		public void NotifyBroadcastTrackCutBegin(string streamUId, Broadcast_TrackPosition pos, string songId, string quality, int silenceQualityThresholdLevel, int requestNumber)
		{
			var trackBeginCall = BroadcastStreamAPI.TrackCutBegin(streamUId, pos, songId, quality, silenceQualityThresholdLevel, requestNumber);

			Notify(trackBeginCall, streamUId, requestNumber, eRequestType.track_begin);
		}

		public void NotifyBroadcastTrackCutEnd(string streamUId, Broadcast_TrackPosition pos, string songId, string quality, int silenceQualityThresholdLevel, int requestNumber)
		{
			var trackEndCall = BroadcastStreamAPI.TrackCutEnd(streamUId, pos, songId, quality, silenceQualityThresholdLevel, requestNumber);

			Notify(trackEndCall, streamUId, requestNumber, eRequestType.track_end);
		}

		public enum eRequestType
		{
			connection_succeeded,
			tags_changed,
			track_begin,
			track_end,
			connection_ended,
			connection_failed
		}

		/// <summary>
		/// syncObj guards _cachedRequests and every helper's list, and syncStoppedList guards
		/// _stoppedStreams. DoWork takes them nested, syncObj first.
		/// </summary>
		class Worker
		{
			object syncObj = new object();
			object syncStoppedList = new object();

			Dictionary<string, StreamEventsHelper> _cachedRequests = new Dictionary<string, StreamEventsHelper>();
			List<string> _stoppedStreams = new List<string>();

			volatile bool _shouldStop;

			public void QueueRequest(BroadcastStreamAPI apiRequest, string streamUid, int requestNumber, eRequestType req)
			{
				lock (syncObj)
				{
					StreamEventsHelper helper = null;
					_cachedRequests.TryGetValue(streamUid, out helper);
					if (helper != null)
					{
						helper.AddAPIRequest(apiRequest, requestNumber, req);
						_cachedRequests[streamUid] = helper;
					}
					else
					{
						helper = new StreamEventsHelper(streamUid);
						helper.AddAPIRequest(apiRequest, requestNumber, req);
						_cachedRequests.Add(streamUid, helper);
					}
				}
			}

			public void StreamStopped(string streamUId)
			{
				lock (syncStoppedList)
				{
					_stoppedStreams.Add(streamUId);
				}
			}

			public void DoWork()
			{
				// The round-robin index into the dictionary advances once per pass and wraps at
				// Count; with 3 streams it visits 0, 1, 2, 0.
				int currentStreamEventHandlerToProcess = 0;
				string streamUId = string.Empty;


				while (!_shouldStop)
				{
					StreamEventsHelper helper = null;
					lock (syncObj)
					{
						if (_cachedRequests.Count > 0)
						{
							helper = _cachedRequests.ElementAt(currentStreamEventHandlerToProcess).Value;
							streamUId = _cachedRequests.ElementAt(currentStreamEventHandlerToProcess).Key;
						}

						currentStreamEventHandlerToProcess++;
						if (currentStreamEventHandlerToProcess >= _cachedRequests.Count)
							currentStreamEventHandlerToProcess = 0;
					}

					if (helper != null)
					{
						BroadcastStreamAPI apiRequest = null;
						while (true)
						{
							lock (syncObj)
							{
								// getFirstApiRequest re-sorts on each call, so a lower-numbered
								// request queued later is still sent first.
								apiRequest = helper.getFirstApiRequest();
							}

							if (apiRequest != null)
							{
								// Sent outside the lock so QueueRequest can add requests
								// meanwhile, followed by a 10 ms pause between requests.
								apiRequest.Request();
								Thread.Sleep(10);
							}

							lock (syncObj)
							{
								if(apiRequest != null)
									helper.removeFirstApiRequest();

								if (helper.IsRequestListEmpty())
								{
									lock (syncStoppedList)
									{
										// A stream is removed only when stopped and its queue is
										// empty. The index is reset because the dictionary shrank.
										if (_stoppedStreams.FindIndex(i => i == streamUId) >= 0)
										{
											_stoppedStreams.Remove(streamUId);
											_cachedRequests.Remove(streamUId);
											currentStreamEventHandlerToProcess = 0;
											break;
										}
									}
								}
							}

							if (apiRequest == null)
							{
								break;
							}
						}
					}

					Thread.Sleep(50);
				}
			}

			public void RequestStop()
			{
				_shouldStop = true;
			}
		}

		class BroadcastRequest
		{
			public BroadcastStreamAPI BroadcastApi;
			public eRequestType RequestType;
			public int RequestNumber;

			public BroadcastRequest(BroadcastStreamAPI api, eRequestType reqType, int reqNumber)
			{
				BroadcastApi = api;
				RequestType = reqType;
				RequestNumber = reqNumber;
			}

		}

		class StreamEventsHelper
		{
			List<BroadcastRequest> BroadcastStreamAPIRequestList;
			string StreamUId;

			private Dictionary<int, bool> CloseRequestList = null;

			public StreamEventsHelper(string streamUid)
				: base()
			{
				StreamUId = streamUid;
				BroadcastStreamAPIRequestList = new List<BroadcastRequest>();
			}

			public void AddAPIRequest(BroadcastStreamAPI apiRequest, int requestNumber, eRequestType reqType)
			{
				BroadcastStreamAPIRequestList.Add(new BroadcastRequest(apiRequest, reqType, requestNumber));
			}

			public BroadcastStreamAPI getFirstApiRequest()
			{
				if (BroadcastStreamAPIRequestList.Count == 0)
					return null;

				// OrderBy is stable, so requests with equal numbers keep their queued order.
				BroadcastStreamAPIRequestList = BroadcastStreamAPIRequestList.OrderBy(i => i.RequestNumber).ToList();
				return BroadcastStreamAPIRequestList[0].BroadcastApi;
			}

			public void removeFirstApiRequest()
			{
				if (BroadcastStreamAPIRequestList.Count>0)
					BroadcastStreamAPIRequestList.RemoveAt(0);
			}

			public bool IsRequestListEmpty()
			{
				return (BroadcastStreamAPIRequestList.Count == 0) ? true : false;
			}
		}
	}
}
