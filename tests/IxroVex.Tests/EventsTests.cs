/*
 * Feeds the notifications handler raw event batches, then checks which ones reach a session
 * listener and when a sequence gap is reported.
 */
using System.Collections.Generic;
using System.Linq;
using IxroVex.TormeraEvents;
using jData.events;
using Xunit;

namespace IxroVex.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// One batch holds a session id, a sequence number and a single SessionPong whose time is
        /// "t" plus that number.
        /// </summary>
        private static string Batch(string session, int sequence)
        {
            return "{\"session\":\"" + session + "\",\"sequenceNumber\":" + sequence + ",\"events\":[{\"$type\":\"jData.events.SessionPong\",\"functionality\":\"session\",\"time\":\"t" + sequence + "\"}]}";
        }

        [Fact]
        public void BatchesOfOtherSessionsAreDroppedAndASequenceGapIsReported()
        {
            var handler = new MessageNotificationsHandler { TormeraSessionId = "s1" };
            int gaps = 0;
            handler.OnEventsSequenceNumberMismatch = () => gaps++;
            var received = new List<TormeraAPIEventBase>();
            handler.AddMessageListener("session", null, received.Add);

            handler.MessagesListener("events@server", Batch("s1", 1));
            handler.MessagesListener("events@server", Batch("other", 2));
            handler.MessagesListener("events@server", "not json");
            handler.MessagesListener("events@server", Batch("s1", 2));
            // Trace: s1#1 and s1#2 are delivered, while the other session's batch and the bad JSON
            // are dropped without moving the count; s1#4 is delivered but skips 3, so the gap
            // callback fires once.
            handler.MessagesListener("events@server", Batch("s1", 4));

            Assert.Equal(new[] { "t1", "t2", "t4" }, received.Cast<SessionPong>().Select(p => p.time));
            Assert.Equal(1, gaps);
        }
    }
}
