/*
 * Turns candidate session codes, from the system clipboard or from a caller, into a login. A code
 * that passes a simple shape test is installed as the session cookie, and the server is then asked
 * for the logged-in user. Only one check runs at a time. Codes the server rejects are remembered
 * and skipped from then on. When a user comes back, all event listeners on the target are removed
 * and the success callback receives the user.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UcHoloplayer.DataModel;
using JalmeRia;
using RenraVo.SimpleUi;
using UnityEngine;

namespace UcHoloplayer.UI
{
    internal class LoginViaClipboardWatcher
    {
        /// <summary>
        /// Kept for the life of this instance, so repeated clipboard reads of the same bad code
        /// never reach the server again.
        /// </summary>
        readonly HashSet<string> codesRejectedByServer = new HashSet<string>();
        /// <summary>
        /// Set before the check is scheduled and cleared only after the server answer is handled.
        /// While it is set, new codes are dropped, not queued.
        /// </summary>
        bool currentlyCheckingLoginCode;
        readonly Action<HoloUser> onLoginSuccess;

        public LoginViaClipboardWatcher(Action<HoloUser> onLoginSuccess)
        {
            this.onLoginSuccess = onLoginSuccess;
        }

        public void monitorSystemClipboard(GameObject target)
        {
            TextEditor te = new TextEditor();
            te.Paste(); //Paste() does not work at all without doing it once before reading once

            // The scheduled callback reads the clipboard and feeds it into the same check as
            // scanned codes.
            target.execOnNextFrame(() => {
                var systemCopyBuffer = GUIUtility.systemCopyBuffer;
                checkLoginCode(target, systemCopyBuffer);
            }, -1, 2f, 0f);
        }

        public bool checkLoginCode(GameObject target, [CanBeNull] string possibleLoginCode)
        {
            // Null users are ignored, so the target's listeners stay in place after a failed
            // lookup.
            return checkLoginCode(target, possibleLoginCode, onLoginWorked: u => {
                if (u != null)
                {
                    EventBus.RemoveAllEventListeners(target);
                    onLoginSuccess(u);
                }
            });
        }

        /// <summary>
        /// Returns false only when the code fails the shape test or was rejected before. True also
        /// covers a code dropped because another check is running.
        /// </summary>
        bool checkLoginCode(GameObject target, [CanBeNull] string possibleLoginCode, Action<HoloUser> onLoginWorked)
        {
            if (!looksLikeValidCode(codesRejectedByServer, possibleLoginCode))
                return false;

            string localPossibleLoginCode = possibleLoginCode;
            if (!currentlyCheckingLoginCode)
            {
                currentlyCheckingLoginCode = true;
                target.execOnNextUpdate(delegate
                {
                    // The cookie is set before the request, so the user lookup runs with this code
                    // as the session.
                    UserManager.addJsessionCookie(localPossibleLoginCode);
                    HoloRestHelper.getLoggedInUser(
                        onUserResult: (loginWorked, u) => {
                            target.execOnNextUpdate(delegate {
                                if (loginWorked)
                                {
                                    onLoginWorked(u);
                                }
                                else
                                {
                                    // A rejected code is remembered, but its cookie is left set in
                                    // the jar.
                                    codesRejectedByServer.Add(localPossibleLoginCode);
                                }
                                currentlyCheckingLoginCode = false;
                            }, 1, 1, 0f);
                        });
                }, 1, 1, 0.1f);
            }
            return true;
        }

        /// <summary>
        /// "12345678901" (11 characters, no space) passes. A 10-character code or "abc def ghijk"
        /// fails. Null fails because HashSet allows a null lookup and the null check then returns
        /// false.
        /// </summary>
        static bool looksLikeValidCode(HashSet<string> codesRejectedByServer, string c)
        {
            if (codesRejectedByServer.Contains(c))
                return false;
            return c != null && c.Length > 10 && !c.Contains(" ");
        }
    }
}
