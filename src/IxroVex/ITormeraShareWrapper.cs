/*
 * Declares a file-path lookup by integer id. It also declares calls that register a file transfer,
 * wait for a transfer confirmation and remove one, the last two keyed by transfer id.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface ITormeraShareWrapper
    {
        string GetFilePath(int iFileId);
        
        void RegisterFileTransfer(string strShareId, bool add);
        bool WaitForTransferConfirmation(string strTransferId);
        bool RemoveTransferConfirmation(string strTransferId);
    }


    //-----------------------------------------------------------------------//
}
