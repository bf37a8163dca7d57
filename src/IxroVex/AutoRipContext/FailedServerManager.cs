/*
 * Remembers stream identifiers that recently failed, each with the time of its latest failure, and
 * reports one as failed only within five minutes of that time. AddFailedServer records a new entry
 * or refreshes an existing one, IsServerFailed answers the query and drops the entry once it has
 * expired, and ClearFaliedServerList forgets every entry. Every method locks the same list, so
 * calls from several threads don't interleave on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    public class FailedServerManager
    {
        protected class FailedServer
        {
            public string streamUID;
            public DateTime failedTime;

            public FailedServer(string streamUid)
            {
                streamUID = streamUid;
                failedTime = DateTime.Now;
            }
        }

        protected List<FailedServer> serverList;
        /// <summary>
        /// Static, so every instance shares the same five-minute window checked in IsServerFailed.
        /// </summary>
        static protected TimeSpan TIMEOUT = new TimeSpan(0, 5, 0);

        public FailedServerManager()
        {
            serverList = new List<FailedServer>();
        }

        public void AddFailedServer(string stremUid)
        {
            lock (serverList)
            {
                FailedServer server = serverList.FirstOrDefault(item => item.streamUID == stremUid);

                if (server == null)
                {
                    serverList.Add(new FailedServer(stremUid));
                }
                else
                {
                    // A repeated failure restarts the window for that uid instead of adding a
                    // duplicate entry.
                    server.failedTime = DateTime.Now;
                }
            }
        }

        public void ClearFaliedServerList()
        {
            lock (serverList)
            {
                serverList.Clear();
            }
        }

        public bool IsServerFailed(string streamUid)
        {
            lock (serverList)
            {
                FailedServer server = serverList.FirstOrDefault(item => item.streamUID == streamUid);

                if (server == null)
                {
                    return false;
                }

                var span = DateTime.Now - server.failedTime;

                // Expiry is lazy: an entry leaves the list only when it is queried after its
                // window has passed. For example, a failure 301 seconds ago gives 301 > 300, so
                // the entry is removed and false is returned.
                if (span.TotalSeconds > TIMEOUT.TotalSeconds)
                {
                    serverList.Remove(server);
                    return false;
                }

                return true;
            }
        }
    }
}
