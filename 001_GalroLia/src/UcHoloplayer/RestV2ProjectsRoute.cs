/*
 * Reads project lists from the v2 projects API: a single request for projects shared with the
 * user, and a stateful pager over recent projects. Both send a GET and check that the decoded
 * response holds a list. They then pass either the list, or an exception with the response's
 * error_v2 code, to the caller's callbacks. The pager keeps the last page it received and sends
 * that page's next cursor as the start of the following request, so one instance must be kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer.DataModel;
using UnityEngine.Networking;

namespace UcHoloplayer
{
    public static class RestV2ProjectsRoute
    {
        /// <summary>
        /// loads the projects shared with the user from the api
        /// </summary>
        /// <param name="onListLoaded"></param>
        /// <param name="onError"></param>
        public static void loadSharedProjects(Action<List<Project>> onListLoaded, Action<Exception, string> onError, string startOffsetKey = null, int stepSize = 5)
        {
            var url = "https://app.service.example/v2/projects/shared";
            var webRequest = UnityWebRequest.Get(url).SendV2(61000);
            webRequest.onSuccess<SharedProjectsResponse>(sharedProjects =>
            {
                // A response without a data list counts as a failure, not an empty result, and the
                // null-conditional reads keep a null response from throwing here.
                if (sharedProjects == null || sharedProjects.data == null)
                {
                    onError(new Exception("Returned list was null or emtpy! Error=" + sharedProjects?.error), sharedProjects?.error_v2);
                    return;
                }

                onListLoaded(sharedProjects.data);
            })
            .onError = (e) => onError(e, null);
        }


        /// <summary>
        /// Cursor-based pager: one instance walks the recent projects from the first page to the
        /// page whose next cursor is empty.
        /// </summary>
        public class RecentProjectsList
        {
            private RecentProjectList currentRecentProjectsPage;

            private bool currentlyLoadingNextPage;

            /// <summary>
            /// loads the next page of recent projects from the api
            /// </summary>
            /// <param name="onNewOnlineProjectArrived"></param>
            /// <param name="onConnectionError"></param>
            public void loadNextPage(Action<Project> onNewOnlineProjectArrived, Action<Exception, string> onConnectionError)
            {
                // Skips while a request is in flight and after the last page, meaning a loaded
                // page with an empty next cursor. Before the first load the page is null and the
                // flag false, so the first call proceeds.
                if (currentlyLoadingNextPage || (currentRecentProjectsPage != null && currentRecentProjectsPage.next.isNullOrEmpty()))
                {
                    return;
                }

                currentlyLoadingNextPage = true;

                //where do we need to step to get to the next?
                String tempStartOffset = currentRecentProjectsPage?.next;

                // On the first call the cursor is null, so no start parameter is sent and the
                // first page is requested.
                loadRecentProjects(newPage =>
                {
                    currentRecentProjectsPage = newPage;
                    currentlyLoadingNextPage = false;
                    foreach (Project project in currentRecentProjectsPage.projects)
                    {
                        onNewOnlineProjectArrived(project);
                    }
                },
                    (ex, errorCode) =>
                    {
                        // Clearing the flag while leaving the stored page unchanged lets the next
                        // call retry the same cursor.
                        currentlyLoadingNextPage = false;
                        onConnectionError(ex, errorCode);
                    },
                    tempStartOffset);
            }

            /// <summary>
            /// loads a page of recent projects from the api
            /// </summary>
            /// <param name="onListLoaded"></param>
            /// <param name="onError"></param>
            private static UnityWebResponse loadRecentProjects(Action<RecentProjectList> onListLoaded, Action<Exception, string> onError, string startOffsetKey = null, int stepSize = 5)
            {
                // For example stepSize 5 and cursor abc give step=5 and start=abc; a null or empty
                // cursor leaves start out.
                var queryParams = new Dictionary<string, string>
                {
                    ["step"] = "" + stepSize
                };
                if (!startOffsetKey.isNullOrEmpty())
                {
                    queryParams.Add("start", startOffsetKey);
                }

                string url = "https://app.service.example/v2/projects/recent";

                url = url + RestHelper.queryParamsToString(queryParams);

                var webRequest = UnityWebRequest.Get(url).SendV2(61000);
                webRequest.onSuccess<RecentProjectListResponse>(recentProjectsResp =>
                {
                    RecentProjectList recentProjects = recentProjectsResp?.data;

                    if (recentProjects == null || recentProjects.projects == null)
                    {
                        onError(new Exception("Returned list was null or emtpy! Error=" + recentProjectsResp?.error_v2), recentProjectsResp?.error_v2);
                        return;
                    }

                    onListLoaded(recentProjects);
                });
                webRequest.setOnError((e) => onError.InvokeIfNotNull(e, null));
                return webRequest;
            }
        }
        

        /// <summary>
        /// Shapes of the decoded response bodies; data holds the list and error_v2 the code
        /// forwarded to onError.
        /// </summary>
        [Serializable]
        class RecentProjectListResponse
        {
            public string status;
            public RecentProjectList data;
            public string error;
            public string error_v2;
            [Obsolete]
            public string code;
        }
        [Serializable]
        class RecentProjectList
        {
            public List<Project> projects;
            /// <summary>
            /// Cursor for the following page; the pager treats empty as the end.
            /// </summary>
            public string next;
        }

        [Serializable]
        class SharedProjectsResponse
        {
            public List<Project> data;
            public string next;
            public string status;
            public string error;
            public string error_v2;
            [Obsolete]
            public string code;
        }
    }
}
