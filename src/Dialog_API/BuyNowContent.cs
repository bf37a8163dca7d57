using System;
using System.Collections.Generic;
using System.Xml;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Dialog_API
{
    /// <summary>
    /// The texts of a buy-now dialog: the offer document from the server (one element per text),
    /// the reason line for the restricted feature and the feature's close-button caption.
    /// </summary>
    public class BuyNowContent
    {
        readonly TormeraViewType view;
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public BuyNowContent(TormeraViewType view)
        {
            this.view = view;
        }

        public string ErrorCode { get; set; }

        public string ReasonText { get; private set; }

        public string SpecialOffer { get; private set; }

        public string BuyUrl { get; private set; }

        /// <summary>
        /// Set when the offer asks for a redirect page (no longer supported by the dialog).
        /// </summary>
        public Uri WebPageRedirectUri { get; private set; }

        public string this[string name]
        {
            get { string s; return texts.TryGetValue(name, out s) ? s : null; }
        }

        public void ParseXML(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                    texts[node.Name] = node.InnerText;
            }
            SpecialOffer = this["SpecialOffer"];
            BuyUrl = this["BuyUrl"];
            string redirect = this["WebPageRedirect"];
            if (!string.IsNullOrEmpty(redirect))
                WebPageRedirectUri = new Uri(redirect, UriKind.RelativeOrAbsolute);
        }

        public void AdjustBuyNowReasonText(EnumTormeraFeatures feature, ILicenseManager licenseManager)
        {
            string key = feature == EnumTormeraFeatures.UNKNOWN ? "BuyNowDlg_Reason_" + view : "BuyNowDlg_Reason_" + feature;
            ReasonText = this["Reason"] ?? GUIUtils.GetStringResource(key, null);
        }

        /// <summary>
        /// The feature's own close-button caption, or null when it has none.
        /// </summary>
        public string GetBuyNowCloseButtonText(EnumTormeraFeatures feature)
        {
            return GUIUtils.GetStringResource("BuyNowDlg_CloseButton_" + feature, null);
        }

        public void ClearSpecialOffer()
        {
            SpecialOffer = null;
        }
    }

    /// <summary>
    /// The texts of the pre-buy-now dialog of a feature, from the string resources of the view.
    /// </summary>
    public class FeatureTexts
    {
        readonly TormeraViewType view;

        public FeatureTexts(TormeraViewType view)
        {
            this.view = view;
        }

        public void GetPreBuyNowTexts(preBuyNowFeatures feature, out string landingPageCaption, out string landingPageDisclaimer, out string dialogCaption,
            out string dialogContent, out string checkboxText, out string buyNowReason, out string buyNowCloseButtonText)
        {
            string prefix = "PreBuyNow_" + feature + "_";
            landingPageCaption = Text(prefix + "LandingPageCaption");
            landingPageDisclaimer = Text(prefix + "LandingPageDisclaimer");
            dialogCaption = Text(prefix + "DialogCaption");
            dialogContent = Text(prefix + "DialogContent");
            checkboxText = Text(prefix + "CheckboxText");
            buyNowReason = Text(prefix + "BuyNowReason");
            buyNowCloseButtonText = Text(prefix + "BuyNowCloseButtonText");
        }

        string Text(string key)
        {
            return GUIUtils.GetStringResource(key + "_" + view, null) ?? GUIUtils.GetStringResource(key);
        }
    }
}
