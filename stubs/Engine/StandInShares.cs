// Stands in for the engine's file shares: the files it offers to the user's devices and the transfers
// it has confirmed; the program's file-share server (AnywhereHTTPServer) sends them.
using System.Collections.Generic;
using IxroVex;

namespace EngineStandIn
{
    public class StandInShares : ITormeraShareWrapper
    {
        private readonly object sync = new object();
        private readonly List<string> files = new List<string>();
        private readonly HashSet<string> confirmedTransfers = new HashSet<string>();

        /// <summary>
        /// Offers a file and returns its id.
        /// </summary>
        public int Share(string path)
        {
            lock (sync)
            {
                files.Add(path);
                return files.Count;
            }
        }

        public void ConfirmTransfer(string transferId)
        {
            lock (sync)
            {
                confirmedTransfers.Add(transferId);
            }
        }

        public string GetFilePath(int iFileId)
        {
            lock (sync)
            {
                return iFileId >= 1 && iFileId <= files.Count ? files[iFileId - 1] : null;
            }
        }

        /// <summary>
        /// Nothing in the stand-in limits or reports running transfers.
        /// </summary>
        public void RegisterFileTransfer(string strShareId, bool add)
        {
        }

        public bool WaitForTransferConfirmation(string strTransferId)
        {
            lock (sync)
            {
                return strTransferId != null && confirmedTransfers.Contains(strTransferId);
            }
        }

        public bool RemoveTransferConfirmation(string strTransferId)
        {
            lock (sync)
            {
                return confirmedTransfers.Remove(strTransferId);
            }
        }
    }
}
