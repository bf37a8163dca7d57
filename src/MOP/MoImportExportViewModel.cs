/*
 * Bindable import and export availability: one flag value for normal commands, one for drag and
 * drop, and an export tooltip, with IsExportEnabled derived from the first.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace MOP
{
    public class MoImportExportViewModel : BindableObject
    {
        #region Members

        protected EImportExport importExportEnabled = EImportExport.NoImportExport;

        /// <summary>
        /// Kept apart from ImportExportEnabled so drag and drop can allow a different set of
        /// operations.
        /// </summary>
        protected EImportExport importExportEnabledDragDrop = EImportExport.NoImportExport;

        protected String exportTooltip = String.Empty;

        #endregion Members

        #region Properties

        public EImportExport ImportExportEnabled
        {
            get
            {
                return importExportEnabled;
            }
            set
            {
                // IsExportEnabled depends on this value, so it is announced after every assignment
                // as well.
                SetAndNotify(ref importExportEnabled, value, "ImportExportEnabled");
                Notify("IsExportEnabled");
            }
        }

        public EImportExport ImportExportEnabledDragDrop
        {
            get
            {
                return importExportEnabledDragDrop;
            }
            set
            {
                SetAndNotify(ref importExportEnabledDragDrop, value, "ImportExportEnabledDragDrop");
            }
        }

        public Boolean IsExportEnabled
        {
            get
            {
                // True only when every bit of EImportExport.Export is set in the value; the
                // drag-and-drop flags do not affect it.
                return (ImportExportEnabled & EImportExport.Export) == EImportExport.Export;
            }
        }

        public String ExportTooltip
        {
            get
            {
                return exportTooltip;
            }
            set
            {
                SetAndNotify(ref exportTooltip, value, "ExportTooltip");
            }
        }

        #endregion Properties
    }
}
