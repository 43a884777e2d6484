/*
 * Shows a login screen with email and password fields plus social-provider buttons, and routes
 * each successful login back through one callback. showLoginScreen must run first, because it
 * stores the screen host and the onLoggedInDone callback that signIn, guest and the browser path
 * use later. Email sign-in goes through HoloRestHelper. The provider buttons, the SSO button and
 * account creation instead build a login-page URL with query parameters and hand it to the user
 * manager, which opens the browser and reports the resulting user.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.property_system;
using UnityEngine;
using UnityEngine.Networking;

public class NativeLogin : ILoginDelegate
{
    /// <summary>
    /// Screen host passed to showLoginScreen; its saveAndCloseScreen closes the login screen after
    /// a login or guest entry.
    /// </summary>
    SimpleUiScreen ui;
    LoginScreenUI loginScreen;

    /// <summary>
    /// Callback taking (success, user): the email path calls it only on success, while the browser
    /// path calls it on every return with success = user != null.
    /// </summary>
    Action<bool, HoloUser> onLoggedInDone;

    public LoginScreenUI showLoginScreen(SimpleUiScreen ui, string title, Action<bool, HoloUser> onLoggedInDone)
    {
        // Each button's element id is paired with a handler that starts the browser login for one
        // provider, or opens the company SSO page.
        var buttons = new List<SocialLoginElement> {
            new SocialLoginElement("googleLogin-button", element => google()),
            new SocialLoginElement("autodeskLogin-button", element => autodesk()),
            new SocialLoginElement("procoreLogin-button", element => procore()),
            new SocialLoginElement("bluebeamLogin-button", element => bluebeam()),
            new SocialLoginElement("companySSOLogin-button", element => sso())
        };

        loginScreen = new LoginScreenUI(this, buttons, title, true, true);
        ui.show(loginScreen, false);
        this.ui = ui;
        this.onLoggedInDone = onLoggedInDone;
        return loginScreen;
    }

    public void signIn(string email, string password)
    {
        // The indicator started here under the "signIn" key is set to 100 in the callback,
        // whatever the login result.
        ProgressScreen.showProgress("signIn", 0, true, "Please wait...", 30000);

        HoloRestHelper.loginWithEmailPw(email, password, (success, user) => {
            ProgressScreen.showProgress("signIn", 100, true, "Please wait...", 30000);
            if (success && user != null) {
                this.ui.saveAndCloseScreen(); // the login screen closes before a screen shown on login opens
                onLoggedInDone(success, user);
            } else {
                // Both a failed request and a success flag with no user land here, and the login
                // screen stays open for another try.
                RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showError("Login failed", "Please, check your email and password.", "Ok", () => { });
            }
        });
    }

    public void forgotPassword(string email)
    {
        HoloRestHelper.resetPassword(email, (bool resetWorked) => {
            if (resetWorked) {
                RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showInfo("Email sent!", "Please check your email, for the instructions to reset password.", "Ok", null);
            } else {
                RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showError("Password reset failed", "Please retry and contact " + Constants.supportEmail + " if needed", "Ok", null);
            }
        });
    }

    public void createAccount(string email, string password)
    {
        // Opens the registration section of the web login page through the same browser flow that
        // the provider buttons use.
        login("https://app.viewerportal.example/user-module#register");
    }

    public void guest()
    {
        // Continues without an account: only the login screen is closed, and onLoggedInDone is not
        // called.
        ui.saveAndCloseScreen();
    }

    void autodesk() { login("https://app.viewerportal.example/user-module/#login", "autodesk"); }
    void bluebeam() { login("https://app.viewerportal.example/user-module/#login", "bluebeam"); }
    void procore() { login("https://app.viewerportal.example/user-module/#login", "procore"); }
    void google() { login("https://app.viewerportal.example/user-module/#login", "google"); }
    void facebook() { login("https://app.viewerportal.example/user-module/#login", "facebook"); }
    void sso() { login("https://app.viewerportal.example/user-module/#ssologin"); }

    void login(string loginURL, string provider = null)
    {
        // An empty URL falls back to the general login page.
        if (loginURL.isNullOrEmpty())
        {
            loginURL = "https://app.viewerportal.example/user-module/#login";
        }

        // The parameters below are appended with '&' after the query string built here from the
        // redirect URL scheme.
        loginURL = loginURL + UserManager.generateAllQueryParamsForLoginPageUrl(UserManager.Instance.redirectUrlSchemeAfterLogin);

        // The provider parameter is added only when not on iOS and only when a provider was given;
        // SSO and registration never pass one.
        if (!provider.isNullOrEmpty() && (!RenraVo.SimpleUi.Util.SystemHelper.isIos()))
        {
            loginURL += "&provider=" + provider;
        }
        loginURL += "&code=true";

        Debug.Log("Login URL: " + loginURL);

        // The browser callback reports success as user != null and notifies before closing the
        // screen, which is the reverse of the email path's order.
        UserManager.Instance.triggerDefaultLoginProcedureViaBrowser(loginURL, (HoloUser user) =>
        {
            onLoggedInDone(user != null, user);
            this.ui.saveAndCloseScreen();
        });
    }
}
