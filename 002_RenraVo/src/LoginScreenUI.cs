using System;
using System.Collections.Generic;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

public interface ILoginDelegate {
  void forgotPassword(string email);
  void signIn(string email, string password);
  void createAccount(string email, string password);
  void guest();
}

public class SocialLoginElement {
  public string uiID;
  public Action<SocialLoginElement> onClick;
  public SocialLoginElement(string uiID, Action<SocialLoginElement> onClick) {
    this.onClick = onClick;
    this.uiID = uiID;
  }
}

public class LoginScreenUI : UiScreen
{
  GameObject uiGo;
  UiInjectionLinkMap uiMap;

  string email;
  string password;

  string title;
  List<SocialLoginElement> socialLogins = new List<SocialLoginElement>();

  ThemeColorEnforcer emailColorEnforcer;
  ThemeColorEnforcer passwordColorEnforcer;

  GameObject emailWarning;
  GameObject passwordWarning;

  ILoginDelegate loginDelegate;

  public const string COMPANY_SSO_LOGIN = "companySSOLogin-button";
  ThemeColorEnforcer.MaterialColorElem defaultBorderColor = ThemeColorEnforcer.MaterialColorElem.colorShadows;
  ThemeColorEnforcer.MaterialColorElem redBorderColor = ThemeColorEnforcer.MaterialColorElem.colorWarningText;

  public LoginScreenUI (ILoginDelegate loginDelegate, 
                        List<SocialLoginElement> socialLogins,
                        string title, bool create = true, bool guest=true) {
    this.loginDelegate = loginDelegate;
    this.socialLogins = socialLogins;
    this.title = title;
  }

  public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
    uiGo = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("LoginScreenUiV2"));
    uiMap = uiGo.createUiInjectionLinkMap();

    emailColorEnforcer = uiMap.getTargetComp<ThemeColorEnforcer>("email-border");
    passwordColorEnforcer = uiMap.getTargetComp<ThemeColorEnforcer>("password-border");

    emailWarning = uiMap.getGameObject("email-warning");
    passwordWarning = uiMap.getGameObject("password-warning");

    setEmailErrorHidden(true);
    setPasswordErrorHidden(true);

    InternetConnectionHelper.hasInternet((bool hasInet) => {
      uiMap.getTargetComp<GameObject>("NetworkTextWarning").aEx_SetActive(!hasInet);
    },
    timeoutInSec: 1.5f);

    email = loadEmailFromPlayerPrefs();
    if (email.isNullOrEmpty()) {
      email = null;
    }
    uiMap.setupInputField("email-inputField", email, null, (string newVal) => {
      email = newVal;
      validateEmail();
      saveEmailToPlayerPrefs(email);
    });

    password = loadPasswordFromPlayerPrefs();
    if (password.isNullOrEmpty()) {
      password = null;
    }
    uiMap.setupInputField("password-inputField", password, null, (string newVal) => {
      password = newVal;
      validatePassword();
      savePasswordToPlayerPrefs(password);
    });

    uiMap.setupToggleCheckbox("remember-me-checkbox", loadSettingIfPwShouldBeSaved(), null, (bool newVal) => {
      saveSettingIfPwShouldBeSaved(newVal);
      if (newVal) {
        savePasswordToPlayerPrefs(password);
      } else {
        clearPasswordFromPlayerPrefs();
      }
      return true;
    });

    uiMap.setupText("LoginScreenCaption", title);
    uiMap.setupButton("signin-button", (go) => signIn());
    uiMap.setupButton("forgot-button", (go) => DialogBoxOverlayV2.showWithTwoOptions("Reset Password", "Do you want to reset your password?", "Reset Password", () => forgotPassword(), "No", () => {}));
    uiMap.setupButton("create-button", (go) => createAccount());
    uiMap.setupButton("guest-button", (go) => guest());
    uiMap.setupButton("close-button", (go) => { ui.cancelAndCloseScreen(); });

    try {
      setupSocialLoginButtons();
    } catch (Exception e) {
      Log.e(e);
    }
  }

  static void saveEmailToPlayerPrefs(string email) {
    if (email != null) {
      PlayerPrefs.SetString("LoginScreenUI-stored-email", email);
    }
  }

  static string loadEmailFromPlayerPrefs() {
    string value = PlayerPrefs.GetString("LoginScreenUI-stored-email", null);
    return value;
  }

  static string loadPasswordFromPlayerPrefs() {
    if (loadSettingIfPwShouldBeSaved()) {
      return PlayerPrefsV2.GetStringDecrypted("LoginScreenUI-stored-pw", null, "YOUR_PASSWORD_ENCRYPTION_KEY");
    } else {
      return null;
    }
  }

  static void savePasswordToPlayerPrefs(string password) {
    if (password != null && loadSettingIfPwShouldBeSaved()) {
      PlayerPrefsV2.SetStringEncrypted("LoginScreenUI-stored-pw", password, "YOUR_PASSWORD_ENCRYPTION_KEY");
    }
  }

  static void clearPasswordFromPlayerPrefs() {
    PlayerPrefs.SetString("LoginScreenUI-stored-pw", null);
  }

  static bool loadSettingIfPwShouldBeSaved() {
    return PlayerPrefsV2.GetBool("LoginScreenUI-pw-should-be-saved", false);
  }

  static void saveSettingIfPwShouldBeSaved(bool pwShouldBeSaved) {
    PlayerPrefsV2.SetBool("LoginScreenUI-pw-should-be-saved", pwShouldBeSaved);
  }

  void setupSocialLoginButtons () {
    socialLogins.ForEach((elem) => {
      if (elem.uiID == COMPANY_SSO_LOGIN) {
        uiMap.setupButton(elem.uiID, (go) => elem.onClick?.Invoke(elem));
      } else {
        uiMap.getTargetComp<Button>(elem.uiID).gameObject.aEx_SetActive(false);
      }
    });
  }

  void signIn () {
    if (validateEmail() && validatePassword()) {
      loginDelegate.signIn(email, password);
    }
  }
    
  void forgotPassword () {
    if (validateEmail()) {
      loginDelegate.forgotPassword(email);
    }
  }

  void createAccount () {
    loginDelegate.createAccount(email, password);
  }

  void guest () {
    loginDelegate.guest();
  }

  bool validateEmail () {
    setEmailErrorHidden(!email.isNullOrEmpty());
    return !email.isNullOrEmpty();
  }

  void setEmailErrorHidden(bool isHidden) {
    emailWarning.aEx_SetActive(!isHidden);
    emailColorEnforcer.selectedColor = isHidden ? defaultBorderColor : redBorderColor;
  }

  bool validatePassword () {
    setPasswordErrorHidden(!password.isNullOrEmpty());
    return !password.isNullOrEmpty();
  }

  void setPasswordErrorHidden(bool isHidden) {
    passwordWarning.aEx_SetActive(!isHidden);
    passwordColorEnforcer.selectedColor = isHidden ? defaultBorderColor : redBorderColor;
  }
}
