/*
 * Executes command-line parameters, also ones another instance passed on; returns an int.
 */
using System.Collections.Generic;

namespace ManagedInterfaces
{
    public interface ICommandLineExecutor
    {
        int ExecuteCommandLine(List<string> parameters, bool wasInitiatedByOtherInstance);
    }
}
