/*
 * Holds data shared between dialog code and the client report: the screen resolution and hash
 * copied into CClientInfo, the license manager it queries, the update block, a dialog launcher, a
 * delay handler and a tray flag. Fields are public and are set by callers after construction.
 * getBuyNowDialogDescription reads the buy-now description out of the update block.
 */
using IxroVex;
using BaseServicesNet;
using ManagedConfig;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using System;
using System.Net.Http;
using System.Security.Principal;
using System.Windows;
using System.Xml.Xsl;
using Dialog_API;
using jAudiolicense;
using jAudiolicenseManager;
using Microsoft.Win32.TaskScheduler;
using BaseServices.Net;
using ManagedInterfaces;
using TaskDialogInterop;
using System.Windows.Controls;
using IxroVex.Utils;
using IxroVex.UpdateCheckManager;

namespace Dialog_API
{
    public class DialogAPIData
    {
        /// <summary>
        /// Created with the instance; the private setter keeps the handler from being swapped.
        /// </summary>
        public DialogDelayHandling delayHandler { get; private set; } = new DialogDelayHandling();
        public string screenResolution;
        public string tormeraHash;
        /// <summary>
        /// Must be set before a CClientInfo is built from this object.
        /// </summary>
        public ILicenseManager _LicenseManager = null;

        public UpdateBlock updateBlock = null;
        public IDialogLauncher dialogLauncher = null;
        public Boolean traySeesClient = false;

        /// <summary>
        /// updateBlock must be set before the call, because it is dereferenced without a check.
        /// Returns null when there is no buy-now section or that section has no dialog description.
        /// </summary>
        public DialogDescriptionGeneral getBuyNowDialogDescription()
        {
            if (updateBlock.Buynow != null && updateBlock.Buynow.DialogDescription != null)
            {
                return updateBlock.Buynow.DialogDescription.General;
            }
            return null;
        }
    }
}
