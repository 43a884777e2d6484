using System;
using UcHoloplayer;
using UnityEngine.Networking;

namespace GalroLia.SiteStream
{
    public static class SiteStreamHelper
    {
        class TokenResponse
        {
            public string data;
            public string error;
        }

        /// <summary>
        /// Asks the backend (with the user's session) for the session id the camera's JobWatch plugin
        /// uses to upload the site stream.
        /// </summary>
        public static void getJsessionViaToken(string jsession, Action<string> onJsessionForSiteStream, Action<Exception> onError) {
            var request = UnityWebRequest.Get(Constants.jsessionViaTokenUrl);
            request.SetRequestHeader("Cookie", "JSESSIONID=" + jsession);
            request.SendV2(61000).onSuccess<TokenResponse>(resp => {
                if (resp == null || string.IsNullOrEmpty(resp.data)) {
                    onError(new Exception("No site stream session received: " + resp?.error));
                    return;
                }
                onJsessionForSiteStream(resp.data);
            }).onError = onError;
        }
    }
}
