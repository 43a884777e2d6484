namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// Payload of the company usage route: the area (sqft) the user and the company use, have assigned and in total.
    /// </summary>
    public class CompanyUsageData
    {
        public CompanyUsageUser user { get; set; }

        public CompanyUsageCompany company { get; set; }

        /// <summary>
        /// Area the user may still use: its own assignment if it has one, else what is left of the company's total.
        /// </summary>
        public long sqftLeft()
        {
            if (user != null && user.sqftAssigned > 0)
            {
                return user.sqftAssigned - user.sqftUsed;
            }
            return company == null ? 0 : company.sqftTotal - company.sqftUsed;
        }
    }
}
