/*
 * Declares how an autotagger is started on a worker thread and cancelled. The start call takes an
 * Action to run when that thread ends.
 */
using System;

namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IMoAutotagger
    {
        //-----------------------------------------------------------------------//

        void startAutotaggerWorkerThread(Action workerThreadEndedNotification);
        void cancelAutotagger();

        //-----------------------------------------------------------------------//
    }
}
