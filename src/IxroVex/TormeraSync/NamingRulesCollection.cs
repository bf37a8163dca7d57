/*
 * Syncs naming rules, each an XML string with a sync id held on the object, through a
 * SyncCollection bound to namingrules. The metadata writes the assigned sync id back into the rule
 * and later reads it as the item's id. Identity rests on that id alone, and no rule is ever
 * reported as deleted.
 */
using System;
using System.Reflection;

using BelsaTra.Utils;

using ManagedInterfaces;

namespace IxroVex.TormeraSync
{   
    public class NamingRule
    {
        /// <summary>
        /// Starts empty, and equality and hashing use it, so two rules without an id compare equal
        /// even when their Xml differs.
        /// </summary>
        private String syncID = String.Empty;

        public void setSyncID(string syncID)
        {
            this.syncID = syncID;
        }

        public String getSyncID()
        {
            return syncID;
        }

        public String Xml { get; set; }

        /// <summary>
        /// Xml plays no part in equality: two rules with the same sync id are equal whatever their
        /// content.
        /// </summary>
        public override bool Equals(object obj)
        {
            NamingRule nm = obj as NamingRule;
            if (nm != null)
            {
                return this.syncID.Equals(nm.syncID);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return syncID.GetHashCode();
        }
    }

    internal class NamingRuleMetadata : PayloadMetadata<NamingRule>
    {
        protected override string _GenerateId(NamingRule rule)
        {
            // No new id is made here: this returns the id last stored by _SetSyncId, which is
            // empty before that.
            return rule.getSyncID();
        }

        protected override bool _IsDeleted(NamingRule rule)
        {
            // No rule is ever reported deleted, and _SetDeleted does nothing.
            return false;
        }
        protected override void _SetDeleted(NamingRule rule)
        {
        }
        protected override String _GroupByProperty(NamingRule rule)
        {
            return String.Empty;
        }
        protected override PropertyInfo _GroupByPropertyInfo(NamingRule rule)
        {
            return null;
        }
        protected override void _SetSyncId(NamingRule rule, string id)
        {
            // Stores the assigned id so that later calls to _GenerateId, Equals and GetHashCode
            // all see it.
            rule.setSyncID(id);
        }
    }

    internal class NamingRulesCollection : SyncCollection<NamingRule>
    {
        public NamingRulesCollection(ITormeraLogin tormeraLogin,
                                       String storagePath,
                                       String uuid,
                                       TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
                                       CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.namingrules, new NamingRuleMetadata(), tormeraLogin, storagePath, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }
}
