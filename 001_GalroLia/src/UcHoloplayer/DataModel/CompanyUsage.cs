/*
 * Plain data holders for square-footage usage, one per user identity and one per company.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace UcHoloplayer.DataModel
{
    public class CompanyUsageUser
    {
        public CompanyUsageUser()
        {
        }

        public string identity
        {
            get;
            set;
        }

        public long sqftUsed
        {
            get;
            set;
        }

        public long sqftAssigned
        {
            get;
            set;
        }
    }

    public class CompanyUsageCompany
    {
        public CompanyUsageCompany()
        {
        }

        public string companyId
        {
            get;
            set;
        }

        public long sqftUsed
        {
            get;
            set;
        }

        public long sqftAssigned
        {
            get;
            set;
        }

        /// <summary>
        /// Only the company holder carries a total next to its used and assigned counts.
        /// </summary>
        public long sqftTotal
        {
            get;
            set;
        }
    }
}
