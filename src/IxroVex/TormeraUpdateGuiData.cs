/*
 * Keeps the caption, tooltip and visibility of the update button as a shared bindable object.
 * Defaults supplied through setDefaultTexts fill only empty values. updateState copies the dialog
 * API's current button data over them, but keeps the existing text wherever the API returns an
 * empty string. Both methods lock the same static object so their reads and writes do not
 * interleave across threads, and the private setters make these methods the only way to change the
 * state.
 */
using ManagedInterfaces;
using System;

namespace IxroVex
{
    /// <summary>
    /// Data for update button in the bottom app bar
    /// </summary>
    public class TormeraUpdateGuiData : BindableObject
    {
        public static TormeraUpdateGuiData Instance { get; private set; }
        static object lockSettings = new object();

        static TormeraUpdateGuiData()
        {
            Instance = new TormeraUpdateGuiData();
        }

        bool isVisible = false;
        string caption = String.Empty;
        string tooltip = String.Empty;

        private TormeraUpdateGuiData()
        {
        }

        public void setDefaultTexts(string caption, string tooltip)
        {
            // Only empty fields are filled, so calling this after updateState keeps texts already
            // supplied by the API.
            lock (lockSettings)
            {
                if ( String.IsNullOrEmpty(Caption) )
                {
                    Caption = caption;
                }

                if ( String.IsNullOrEmpty(Tooltip) )
                {
                    Tooltip = tooltip;
                }
            }
        }

        public void updateState()
        {
            lock (lockSettings)
            {
                Dialog_API.UpdateButtonData updateData = Dialog_API.DialogAPI.Instance.GetUpdateButtonData();

                // Visibility is always taken from the API, unlike the texts below.
                IsVisible = updateData.IsVisible;

                if ( !String.IsNullOrEmpty(updateData.Caption) )
                {
                    Caption = updateData.Caption;
                }

                if ( !String.IsNullOrEmpty(updateData.Tooltip) )
                {
                    Tooltip = updateData.Tooltip;
                }
            }
        } //updateState


        public bool IsVisible
        {
            get { return isVisible; }
            private set { this.SetAndNotify(ref this.isVisible, value, "IsVisible"); }
        }

        public string Caption
        {
            get { return this.caption; }
            private set { this.SetAndNotify(ref this.caption, value, "Caption"); }
        }

        public string Tooltip
        {
            get { return this.tooltip; }
            private set { this.SetAndNotify(ref this.tooltip, value, "Tooltip"); }
        }

    } // class TormeraUpdateGuiData
}
