/*
 * Turns a failed project backend response into a user-facing message for a Project. The extension
 * method checks the newer error_v2 field first and maps it through restErrorV2ToErrorText.
 * Otherwise it falls back to matching the older error code, where some codes give a different
 * message depending on whether the logged-in user created or owns the project. Anything
 * unrecognized yields the caller's default text.
 */
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

namespace ZentaFen
{
    public static class HoloRestErrorHandling
    {
        /// <summary>
        /// Order matters: a null response returns defaultError at once, and a non-empty error_v2
        /// wins over error, so a response carrying both is described only by error_v2.
        /// </summary>
        public static string getErrMessageFromResp(this Project proj, HoloResponse resp, string defaultError = "Project sync. error")
        {
            if (resp == null)
            {
                return defaultError;
            }
            if (!resp.error_v2.isNullOrEmpty())
            {
                return getErrorV2Message(resp);
            }
            // no_meet_plan_was_found is split by comparing the project's creatorId with the
            // logged-in user's id: the creator is told their own account is inactive, and anyone
            // else is told the owner's project lost collaboration.
            if (resp.error != null && resp.error.Equals("no_meet_plan_was_found") && proj.creatorId == UserManager.Instance.loggedInUser.userId)
            {
                //This users holo account is no longer active
                return "Your ZenteRio Account is inactive! Please activate your account";
            }
            else if (resp.error != null && resp.error.Equals("no_meet_plan_was_found") && proj.creatorId != UserManager.Instance.loggedInUser.userId)
            {
                //The project owners account is not active, project is no longer editable
                return "This project does no longer have collaboration capabilities. \nPlease contact the owner to upgrade it again.";
            }
            else if (resp != null && !resp.error.isNullOrEmpty() && resp.error.Equals("not_enough_sqrft_error"))
            {
                // Here ownership is decided by isOwnerOf rather than by the creatorId comparison
                // used above.
                if (UserManager.Instance.loggedInUser.isOwnerOf(proj))
                {
                    //the logged in user is the owner of the project
                    return "Upload error! You don't have a plan with enough square feet. \nPlease upgrade to a collaboration plan to upload your changes.";
                }
                else
                {
                    return "This project does no longer have collaboration capabilities. \nPlease contact the owner to upgrade it again";
                }
            }
            else if (resp != null && !resp.error.isNullOrEmpty() && resp.error.Equals("not_found_error"))
            {
                return "Syncing is not possible as the online project has been deleted by the owner";
            }
            return defaultError;
        }
        private static string getErrorV2Message(HoloResponse resp)
        {
            // The response's message is only the fallback for an unrecognized error_v2; e.g.
            // error_v2 "archived" yields the fixed archived text, while an unknown code with an
            // empty message yields "Unknown error".
            string errorMsg = resp.message.isNullOrEmpty() ? "Unknown error" : resp.message;
            string descriptionText = restErrorV2ToErrorText(resp.error_v2, errorMsg);
            return descriptionText;
        }

        /// <summary>
        /// Public, so callers holding only an error_v2 code can map it; codes must match exactly
        /// and case-sensitively, and no_read_permissions differs from no_write_permissions only by
        /// a line break.
        /// </summary>
        public static string restErrorV2ToErrorText(string error_v2, string fallbackErrorText)
        {
            switch (error_v2)
            {
                case "not_found_error":
                    return "Project cannot be saved as it has been deleted by the owner.";
                case "no_write_permissions":
                    return "You currently don't have access to this project. Please contact the owner for more information.";
                case "not_enough_sqrft_error":
                    return "You don't have enough area left to create a collaboration project of this size. \nPlease buy more squarefeet or delete old project to free up area.";
                case "no_read_permissions":
                    return "You currently don't have access to this project. \nPlease contact the owner for more information.";
                case "save_accesslevel_error":
                    return "You are not allowed to save unlisted projects.";
                case "archived":
                    return "Archived project cannot be saved.";
                default:
                    return fallbackErrorText;
            }
        }
    }
}
