/*
 * Holds the state of a search-suggestion control: the text typed so far and the list of proposals
 * shown for it. Both are exposed as properties that raise change notifications when assigned.
 */
using System;
using System.Collections.ObjectModel;
using ManagedInterfaces;

namespace IxroVex.SearchProposal
{
    public class SearchProposalsUserControlDataModel : BindableObject
    {
        #region Variables

        private String currentText;

        private ObservableCollection<object> searchProposalResultList = null;

        #endregion

        #region Contructor

        /// <summary>
        /// Create a new instance of the SearchProposalsUserControlDataModel class.
        /// </summary>
        public SearchProposalsUserControlDataModel()
        {
            // Assigned through the property, so the list is an empty collection rather than null
            // once construction finishes.
            SearchProposalResultList = new ObservableCollection<object>();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<object> SearchProposalResultList
        {
            get { return searchProposalResultList; }
            // Replacing the whole collection is announced here. Adding to or removing from the
            // existing collection is reported by the ObservableCollection itself.
            set { SetAndNotify(ref searchProposalResultList, value, "SearchProposalResultList"); }
        }

        public string CurrentText
        {
            get { return currentText; }
            set { SetAndNotify(ref currentText, value, "CurrentText"); }
        }

        #endregion
    }
}
