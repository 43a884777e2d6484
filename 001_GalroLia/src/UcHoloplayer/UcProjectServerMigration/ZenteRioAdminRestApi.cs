using System;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.UcProjectServerMigration {
    /// <summary>
    /// REST calls of the admin backend (needs an admin session).
    /// </summary>
    public static class ZenteRioAdminRestApi {
        const string adminProjectsUrl = Constants.holoplayerApiBasepath + "/v2/admin/projects/";

        /// <summary>
        /// Loads the admin details of a project including its version history; onResp gets null on failure.
        /// </summary>
        public static void getProjectIncludingVersionHistory(long projectId, Action<AdminGetProjectDetailsResponse> onResp) {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<AdminGetProjectDetailsResponse>(adminProjectsUrl + projectId + "?includeHistory=true", onResp)
                .setOnError(e => {
                    Log.e("getProjectIncludingVersionHistory failed for project " + projectId, e);
                    onResp.InvokeIfNotNull(null);
                });
        }
    }
}
