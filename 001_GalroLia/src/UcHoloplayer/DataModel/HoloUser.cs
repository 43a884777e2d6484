/*
 * Describes a user account as received from a backend, together with the role-name constants and
 * role lists that decide which features the user may use. Two users are equal when their userId
 * matches, and the == and != operators follow the same rule. The extension methods in
 * HoloUserExtensions each pass one of the static role lists and one of the user's role lists to
 * isInAllowedList. For a project where isCollabProject() is true, isInAllowedList checks the
 * project's roles instead of the user's. It also requires write permission on such a project.
 */
using System;
using System.Collections.Generic;

namespace UcHoloplayer.DataModel
{
    [Serializable]
    public class HoloUser
    {
        public string phone;
        public Dictionary<string, object> mailConsents;
        public Dictionary<string, object> mailConsentTimestamps;

        /// <summary>
        /// Marked obsolete with error set to true, so any code that reads or writes this field
        /// fails to compile.
        /// </summary>
        [Obsolete("not filled by backend anymore", true)]
        public List<string> projectIds;
        public long userLeftPaidProjectCount;
        public int userRoles;
        public string mailAddress;
        public string name;
        public string userId;
        public string providerId;
        public string companyName;
        public string lastName;
        public string jobTitle;
        public int userPaidProjectCount;

        [Obsolete("the server will now store the same information in the user.activeRoles field as well")]
        public List<string> subscrRoles;
        public List<string> activeRoles;
        public List<string> inactiveRoles;
        public List<string> activated;

        public List<string> industrieFocuses;

        [Obsolete]
        public int premiumPointsUsed;
        public string profileImageUrl;

        /// <summary>
        /// Holds a Unix timestamp; getAccountCreationDate turns it into a DateTime.
        /// </summary>
        [Obsolete("Use getter instead")]
        public long accountCreationDate;
        public string companyUrl;

        [Obsolete]
        public long lastPremiumPointsTimeStamp;

        [Obsolete]
        public List<string> awards;
        public string fueFlags;

        [Obsolete]
        public int premiumPointsAvailable;
        public long sqrftLeft;
        public long sqrftTotal;
        public long sqrftUsed;
        public long defaultProjectCount;
        public bool newsletterSubscribed;
        public bool haveCamera;
        public string howFound;

        public class MailConsentSettings
        {
            public Newsletter newsletter;
            public Promotional promotional;

            public class Newsletter
            {
            }

            public class Promotional
            {
            }
        }

        public MailConsentSettings mailConsentSettings;

        public HoloUser ()
        {
        }

        public override string ToString ()
        {
            return "User " + name + "(userId=" + userId + ")";
        }

        /// <summary>
        /// Compares only userId, so two instances with different names but the same userId are
        /// equal. The exact GetType check means an instance of a subclass never equals a plain
        /// HoloUser.
        /// </summary>
        public override bool Equals (object obj)
        {
            if (obj == null || GetType () != obj.GetType ()) {
                return false;
            }
            var o = obj as HoloUser;
            return o.userId == userId;
        }

        /// <summary>
        /// Null-safe on the left side: null == null is true, null == user is false. Otherwise it
        /// defers to Equals, which also returns false for a null right side.
        /// </summary>
        public static bool operator== (HoloUser u1, HoloUser u2)
        {
            if (ReferenceEquals (u1, null)) {
                return ReferenceEquals (u2, null);
            }
            return u1.Equals (u2);
        }

        public static bool operator!= (HoloUser u1, HoloUser u2)
        {
            if (ReferenceEquals (u1, null)) {
                return !ReferenceEquals (u2, null);
            }
            return !u1.Equals (u2);
        }

        /// <summary>
        /// Hashes the same field that Equals compares, so equal users land in the same hash bucket.
        /// </summary>
        public override int GetHashCode ()
        {
            return userId.GetHashCode ();
        }

        /// <summary>
        /// Gives the same result as unlistedAllowed for the same project.
        /// </summary>
        [Obsolete("use .unlistedAllowed() instead, all premium user roles can created unlisted projects, thats why this methods works")]
        public bool isAllowedToCreateUnlistedProjects (Project p)
        {
            return this.unlistedAllowed (p);
        }

        public static List<string> ZenterioUserRole = new List<string> {
            PRO_USER,
            BUSINESS_USER,
            BUSINESS_PLUS_USER
       };

        /// <summary>
        /// These names are constants, so the static lists above and below can use them regardless
        /// of where they are declared.
        /// </summary>
        public const string TRIAL_USER = "user_role_trial";
        public const string INACTIVE_USER = "user_role_inactive";
        public const string BASIC_USER = "user_role_basic";
        public const string REAL_ESTATE_USER = "user_role_real_estate";
        public const string CONSTRUCTION_USER = "user_role_construction";
        public const string STARTER_USER = "user_role_starter";
        public const string PRO_USER = "user_role_pro";
        public const string BUSINESS_USER = "user_role_business";
        public const string BUSINESS_PLUS_USER = "user_role_business_plus";
        public const string TRIAL_USER_MULTI_SHEET = "user_role_feat_floorplan_multi";
        public const string FIELDMANAGER_USER_FEATURE = "user_role_feat_fm";
        public const string FIELDMANAGER_USER = "user_role_fm";
        public const string FIELDMANAGER_USER_TRIAL = "user_role_fm_trial";

        /// <summary>
        /// Each list is matched by exact string membership, and one matching role is enough to
        /// grant the feature. For example, a user whose only role is PRO_USER passes unlisted but
        /// not time travel, since PRO_USER appears only in the first list.
        /// </summary>
        public static List<string> allowedRolesUnlisted = new List<string> {
            TRIAL_USER,REAL_ESTATE_USER, CONSTRUCTION_USER, PRO_USER, BUSINESS_USER, BUSINESS_PLUS_USER, FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };

        public static List<string> allowedRolesPrivateFeature = new List<string> {
            TRIAL_USER, CONSTRUCTION_USER, BUSINESS_USER, BUSINESS_PLUS_USER, FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };

        public static List<string> allowedRolesMeasurement = new List<string> {
            TRIAL_USER, CONSTRUCTION_USER, FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };

        public static List<string> allowedRolesTimeTravel = new List<string> {
            TRIAL_USER, CONSTRUCTION_USER, FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };

        public static List<string> allowedRolesMultiFloorplan = new List<string> {
            TRIAL_USER_MULTI_SHEET, TRIAL_USER, REAL_ESTATE_USER, CONSTRUCTION_USER, FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };


        /// <summary>
        /// Feeds isOldPlanUser.
        /// </summary>
        public static List<string> oldPlans = new List<string> {
            STARTER_USER, BUSINESS_USER, BUSINESS_PLUS_USER, PRO_USER
        };

        /// <summary>
        /// The trial lists feed isOnTrial and the just-activated checks. FIELDMANAGER_USER_TRIAL
        /// appears in both trial lists, so that one role satisfies both kinds of check.
        /// </summary>
        internal static List<string> trialPlan = new List<string> {
            TRIAL_USER, FIELDMANAGER_USER_TRIAL
        };

        internal static List<string> multiSheetTrialPlan = new List<string> {
            TRIAL_USER_MULTI_SHEET, FIELDMANAGER_USER_TRIAL
        };

        /// <summary>
        /// Feeds hasCollabPlan.
        /// </summary>
        internal static List<string> collaborationPlan = new List<string> {
            FIELDMANAGER_USER_FEATURE, FIELDMANAGER_USER, FIELDMANAGER_USER_TRIAL
        };

        public System.DateTime getAccountCreationDate ()
        {
            // Passes a default DateTime and the stored timestamp to the shared Unix-timestamp
            // conversion helper.
            return DateTimeExtention.NewDateTimeFromUnixTimestamp(new DateTime(), accountCreationDate);
        }
    }

    public static class HoloUserExtensions {
        /// <summary>
        /// Decides feature access in two ways. Without a project, or with a project that is not
        /// collaborative, it checks userRoles. With a collaborative project, the user's own roles
        /// are ignored, and the project's feature and creator roles decide instead, but only after
        /// write permission is confirmed.
        /// </summary>
        static bool isInAllowedList (this HoloUser user, List<string> allowedRolesForFeature, List<string> userRoles, Project p)
        {
            // An empty or null allowed list denies the feature before any project or role is
            // looked at.
            if (allowedRolesForFeature.isNullOrEmpty ()) {
                return false;
            }

            // only check for project roles if the project is really an collab project
            if (p != null && p.isCollabProject() ) {
                // you need the write permission to enable any features
                if (!p.hasWritePermission (user)) {
                    // Without write permission on a collaborative project the answer is false,
                    // even when the project's roles would allow the feature.
                    return false;
                }

                // Merges both project role lists into a new list; either may be null or empty. A
                // role that appears in both lists is simply checked twice, which does not change
                // the result.
                var rolesToCheck = new List<string> ();
                if (!p.featureRoles.isNullOrEmpty ())
                    rolesToCheck.AddRange (p.featureRoles);
                if (!p.creatorRoles.isNullOrEmpty ())
                    rolesToCheck.AddRange (p.creatorRoles);

                return hasAtLeastOneAllowedRole (allowedRolesForFeature, rolesToCheck);
            }

            // normal project with user roles
            return hasAtLeastOneAllowedRole (allowedRolesForFeature, userRoles);
        }

        /// <summary>
        /// Returns true at the first role in rolesToCheck that the allowed list contains. It
        /// returns false for null or empty input, or when no role matches.
        /// </summary>
        static bool hasAtLeastOneAllowedRole(List<string> allowedRolesForFeature, List<string> rolesToCheck)
        {
            if (rolesToCheck.isNullOrEmpty ()) {
                return false;
            }

            foreach (var r in rolesToCheck) {
                if (allowedRolesForFeature.Contains (r)) {
                    return true;
                }
            }
            return false;
        }

        public static bool unlistedAllowed (this HoloUser user, Project p)
        {
            // Most feature checks pass subscrRoles. The multi-sheet trial check and hasCollabPlan
            // pass activeRoles, and the two just-activated checks pass the activated list.
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.allowedRolesUnlisted, userRoles: user.subscrRoles, p: p);
        }

        public static bool timetravelAllowed (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.allowedRolesTimeTravel, userRoles: user.subscrRoles, p: p);
        }

        public static bool multiFloorplanAllowed (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.allowedRolesMultiFloorplan, userRoles: user.subscrRoles, p: p);
        }

        public static bool measurementAllowed (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.allowedRolesMeasurement, userRoles: user.subscrRoles, p: p);
        }

        public static bool privateProjAllowed (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.allowedRolesPrivateFeature, userRoles: user.subscrRoles, p: p);
        }

        public static bool isOldPlanUser (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.oldPlans, userRoles: user.subscrRoles, p: p);
        }

        internal static bool isOnTrial (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.trialPlan, userRoles: user.subscrRoles, p: p);
        }

        internal static bool isOnMultiSheetTrialPlan (this HoloUser user, Project p)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.multiSheetTrialPlan, userRoles: user.activeRoles, p: p);
        }

        /// <summary>
        /// The project argument defaults to null, so the activated list is checked directly unless
        /// a collaborative project is given.
        /// </summary>
        internal static bool isTrialPlanJustActivated (this HoloUser user, Project p = null)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.trialPlan, userRoles: user.activated, p: p);
        }

        internal static bool isMultiSheetPlanJustActivated (this HoloUser user, Project p = null)
        {
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.multiSheetTrialPlan, userRoles: user.activated, p: p);
        }

        internal static bool isInactiveUser (this HoloUser user)
        {
            // Returns false for a null user. Returns true only when neither activeRoles nor
            // subscrRoles holds any entry; a null list counts as empty.
            return user != null && user.activeRoles.isNullOrEmpty () && user.subscrRoles.isNullOrEmpty ();
        }

        internal static bool hasCollabPlan (this HoloUser user)
        {
            // The project is always null here, so only the user's activeRoles are matched against
            // the collaboration roles.
            return isInAllowedList (user: user, allowedRolesForFeature: HoloUser.collaborationPlan, userRoles: user.activeRoles, p: null);
        }
    }
}
