/*
 * Routes incoming JSON event batches to listeners registered per functionality and resource.
 * MessagesListener parses a body into an event list and drops lists whose session differs from
 * TormeraSessionId. It then checks the sequence numbers for gaps and hands each event to
 * HadleEvent, which finds a delegate under the key built by GetMapKey. The listener dictionary is
 * shared with AddMessageListener and RemoveMessageListener and guarded by locking on it.
 * GetMultipleLocalTracks events skip the map and go to OnGetLocalTracks. Gap reports go to
 * OnEventsSequenceNumberMismatch.
 */
using System;
using System.Collections.Generic;
using jData.events;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents {

    //-----------------------------------------------------------------------//

    public delegate void MessageEventDelegate (TormeraAPIEventBase tormeraEvent);

    //-----------------------------------------------------------------------//

    public class MessageNotificationsHandler {

        //-----------------------------------------------------------------------//

        public Action OnEventsSequenceNumberMismatch {private get; set;}
        /// <summary>
        /// Receives every GetMultipleLocalTracks event in place of the per-key listeners.
        /// </summary>
        public Action<GetMultipleLocalTracks> OnGetLocalTracks {private get; set;}

        /// <summary>
        /// Only event lists whose session equals this value are processed. While it is null or
        /// empty, every message is ignored.
        /// </summary>
        public string TormeraSessionId {get; set;}

        //-----------------------------------------------------------------------//

        public MessageNotificationsHandler() {
            OnEventsSequenceNumberMismatch = null;
            OnGetLocalTracks = null;
            TormeraSessionId = null;
        }

        public void AddMessageListener(String functionality, string resourceId, MessageEventDelegate listener) {
            string mapKey = GetMapKey(functionality, resourceId);

            // The dictionary's indexer throws on a missing key, so a null entry is created first.
            // Delegate.Combine treats null as an empty list.
            lock(messageListeners) {
                if(!messageListeners.ContainsKey(mapKey)) {
                    messageListeners[mapKey] = null;
                }
                // Adding the same listener twice makes it run twice per event.
                messageListeners[mapKey] = (MessageEventDelegate)Delegate.Combine(messageListeners[mapKey], listener);
            }
        }
        public void RemoveMessageListener(String functionality, string resourceId, MessageEventDelegate listener) {
            string mapKey = GetMapKey(functionality, resourceId);

            lock(messageListeners) {
                if(messageListeners.ContainsKey(mapKey)) {
                    // Delegate.Remove drops the last matching occurrence. Removing the only
                    // listener leaves the key mapped to null, which HadleEvent skips.
                    messageListeners[mapKey] = (MessageEventDelegate)Delegate.Remove(messageListeners[mapKey], listener);
                }
            }
        }

        public void MessagesListener(string fromJid, string messageBody) {
            // Null or empty bodies are ignored without touching the sequence state.
            if(!string.IsNullOrEmpty(messageBody)) {
                // Exceptions from parsing or from the sequence check are logged and not passed to
                // the caller.
                try {
                    EventList el = fastJSON.JSON.Instance.ToObject<EventList>(messageBody);
                    if(el == null) {
                        Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"Reset SequenceNumbers for jabber: fastJSON failed to parse the message");
                        // Clearing the counter means the next numbered list is taken as a new
                        // baseline without a gap report.
                        lastSequenceNumber = null;
                    }

                    // The session filter runs before the sequence check, so lists from other
                    // sessions neither advance nor reset the counters.
                    if(el != null && !string.IsNullOrEmpty(TormeraSessionId) && TormeraSessionId.Equals(el.session)) {
                        Logger.Instance().WriteLog(LogLevels.LOG_VERYDEEPTRACE, "Received TormeraEvents.Message for jabber from [" + fromJid + "]:\n" + messageBody);
                        // Gap detection runs before dispatch, so the mismatch callback fires ahead
                        // of the listeners for the list that revealed the gap.
                        CheckSequenceNumberOfEvents(el);
                        HandleEvents(el);
                    }
                } catch(Exception ex) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "BAD TormeraEvents.Message for jabber from [" + fromJid + "]: " + ex.Message);
                    Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, "BAD TormeraEvents.Message for jabber body:\n" + messageBody);
                }
            }
        }
        private void HandleEvents(EventList eventList) {
            // Each event has its own try, so a failing listener does not stop the later events in
            // the same list.
            foreach(TormeraAPIEventBase eventItem in eventList.events) {
                try {
                    HadleEvent(eventItem);
                } catch(Exception ex) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "BAD TormeraEvents.Message for jabber in [" + eventItem.functionality + "]: " + ex.Message + "\n" + ex.StackTrace);
                    Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, "BAD TormeraEvents.Message for jabber body:\n" + fastJSON.JSON.Instance.ToJSON(eventItem));
                }
            }
        }
        private void HadleEvent(TormeraAPIEventBase evt) {
            // This type is matched before the map lookup, so a listener registered under its
            // functionality never receives it.
            if(evt is GetMultipleLocalTracks) {
                OnGetLocalTracks((GetMultipleLocalTracks)evt);
            } else {
                String functionality = evt.functionality;
                String resourceId = null;
                // Only LivingAPIEventBase events carry a resource. Other events use a null
                // resource, which GetMapKey turns into an empty string.
                if(evt is LivingAPIEventBase) {
                    resourceId = ((LivingAPIEventBase)evt).resource;
                }

                string key = GetMapKey(functionality, resourceId);
                MessageEventDelegate listener = null;
                // The delegate is read under the lock and invoked after releasing it. Delegates
                // are immutable, so changes made meanwhile do not affect this call, and other
                // threads are not blocked while listeners run.
                lock(messageListeners) {
                    if(messageListeners.ContainsKey(key)) listener = messageListeners[key];
                }
                if(listener != null)
                    listener(evt);
            }
        }

        /// <summary>
        /// Joins the functionality and the resource with "::" and treats null parts as empty. For
        /// example, ("a", null) gives "a::" and ("a", "b") gives "a::b".
        /// </summary>
        private string GetMapKey(string functionality, string resourceId) {
            if(functionality == null) functionality = "";
            if(resourceId == null) resourceId = "";
            return functionality + "::" + resourceId;
        }

        private void CheckSequenceNumberOfEvents(EventList eventList) {
            // lastSessionId starts empty, so the first list of a new session sets the baseline
            // here instead of being checked for a gap.
            if(!lastSessionId.Equals(eventList.session)) {
                Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, $"TormeraEvents.SequenceNumbers for jabber: NewSession: {lastSessionId} -> {eventList.session}");
                lastSessionId = string.IsNullOrEmpty(eventList.session) ? string.Empty : eventList.session;
                // If the list has no sequence number, the previous lastSequenceNumber stays as it
                // is.
                if(eventList.sequenceNumber.HasValue)
                    lastSequenceNumber = eventList.sequenceNumber.Value;
                else
                    Logger.Instance().WriteLog(LogLevels.LOG_WARN, "TormeraEvents.SequenceNumbers for jabber: NO sequence numbers from server");
            } else if(eventList.sequenceNumber.HasValue) {
                int num = eventList.sequenceNumber.Value;
                // Each list must be exactly one higher than the last. With a previous value of 5,
                // a list numbered 6 passes, while 7 or 5 logs a gap and raises the mismatch
                // callback.
                if(lastSequenceNumber.HasValue && (num != (lastSequenceNumber.Value + 1))) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"TormeraEvents.SequenceNumbers for jabber: GAP in sequence numbers: {lastSequenceNumber} -> {num}");
                    if(OnEventsSequenceNumberMismatch != null) OnEventsSequenceNumberMismatch();
                }
                // The received number becomes the new baseline even after a gap, so each gap is
                // reported once rather than on every later list.
                lastSequenceNumber = num;
            }
        }

        //-----------------------------------------------------------------------//

        private readonly Dictionary<string, MessageEventDelegate> messageListeners = new Dictionary<string, MessageEventDelegate>();
        private string lastSessionId = String.Empty;
        /// <summary>
        /// Starts at 0. The first list of a new session replaces it with that list's number.
        /// </summary>
        private int? lastSequenceNumber = 0;
    }

    //-----------------------------------------------------------------------//

}
