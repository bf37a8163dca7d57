using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// Why the client reports to the dialog server. One main reason is combined with any number of
    /// additional flags, so every member is a separate bit.
    /// </summary>
    [Flags]
    public enum ciReason
    {
        normalStartup = 1,
        shutdownOfTormera = 2,
        osShuttingDown = 4,
        tormeraRestarting = 8,
        shutdownByICE = 16,
        implausibleAffiliateID = 32,
        proxyOnUserSystem = 64,
        containsAbo = 128
    }
}
