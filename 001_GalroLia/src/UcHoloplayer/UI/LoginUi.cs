/*
 * Builds a login screen that takes a session code either from a scanned QR code (head-mounted
 * display) or from the clipboard after the login page opens in a browser (handheld). createUi lays
 * out the screen, turns on the webcam and the QR scanner, and sends each scan that splits cleanly
 * into the shared watcher. The watcher checks the code with the server. On success it turns the
 * scanner off and calls the constructor's callback with true and the user. A lifecycle listener
 * added to the target turns the scanner on again through one callback and turns it and the AR
 * background off through the other.
 */
using System;
using SimpleUi.UI;
using UcCamera;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcHoloplayer.UI
{
    [Obsolete("Use VELVATROLogin instead!")]
    class LoginUi : UiScreen
    {
        string email;
        string password;
        /// <summary>
        /// Called only with true, from the watcher's success path; the callers decide what to do
        /// with the user.
        /// </summary>
        Action<bool, HoloUser> onLoginSuccess;

        LoginViaClipboardWatcher _watcher;
        /// <summary>
        /// Created lazily and then reused, so the QR path and the clipboard path share one set of
        /// rejected codes and one in-flight flag.
        /// </summary>
        LoginViaClipboardWatcher watcher
        {
            get
            {
                if (_watcher == null)
                {
                    _watcher = new LoginViaClipboardWatcher(delegate (HoloUser u)
                    {
                        // The scanner is switched off before the callback runs, so the callback
                        // cannot receive a second result from a scan that arrives later.
                        setQrScannerEnabled(enableQrScanner: false);
                        onLoginSuccess(true, u);
                    });
                }
                return _watcher;
            }
        }

        /// <summary>
        /// Login precedure for GoogleVR (is not used at all on Android/iOS)
        /// </summary>
        public LoginUi(Action<bool, HoloUser> onLoginSuccess)
        {
            this.onLoginSuccess = onLoginSuccess;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject holder = f.newDefaultVerticalContainer(target);
            holder.aEx_addChild(f.newActionbar(ui, "Login", TextAnchor.MiddleLeft), false);

            //LoginScan
            setQrScannerEnabled(enableQrScanner: true);
            EventBus.AddEventListener(target, "qrMarkerFound", delegate (ZXing.Result scanResult, QrCodeScanner scanner)
            {
                string scanResultText = scanResult.Text;
                // For a scan such as "X/l/ABC" the split gives two parts and "ABC" is the code. A
                // text with no "/l/" or with two of them gives another part count and is ignored.
                string[] split = scanResultText.Split("/l/");

                //check if we found the expected (link) result
                if (split != null && split.Length == 2)
                {
                    //this should be the code result
                    string resultCode = split[1];
                    watcher.checkLoginCode(target, resultCode);
                }
            });

            //HMD -> userstory
            if (VRHelper.IsHmd())
            {
                ARBackground.instance(true).aEx_setEnabled(true);
                GameObject containerGo = f.newVerticalCard(holder);

                //Step1 Card
                containerGo.aEx_addChild(f.newTextCaption("1. On your PC open a browser and go to:"), false);
                GameObject step1card = f.newVerticalCard(containerGo);
                string link = "https://app.sitecapture.example/login";
                step1card.aEx_addChild(f.newTextCaption(link, 25, TextAnchor.MiddleCenter), false);

                //Step2
                containerGo.aEx_addChild(f.newTextCaption("2. Scan the Login QR code with your GearVR"), false);

                // Set the colors double transparent (0.3f twice.)
                setBgTransparency(holder, 0.3f);
                setBgTransparency(containerGo, 0.3f);
                setBgTransparency(step1card, 0.3f);
            }
            //Handheld
            else
            {
                // The handheld path watches the clipboard and opens the browser right away. The
                // button below only opens the browser again.
                watcher.monitorSystemClipboard(target);
                triggerLoginViaBrowser();

                GameObject btnContainer555 = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding);
                btnContainer555.aEx_addChild(f.newPlaceholder(), false);
                f.initTransformStretchMiddle(btnContainer555.aEx_addChild(f.newImage("UcHoloplayer/Icons/ic_newHB", 1, null, 200), false)); // setMiddleAnchor
                btnContainer555.aEx_addChild(f.newPlaceholder(), false);
                f.initTransformStretchMiddle(btnContainer555.aEx_addChild(f.newButton("Login", delegate
                {
                    triggerLoginViaBrowser();
                }), false)); // setMiddleAnchor
            }

            // The second callback also hides the AR background that the headset branch turned on.
            target.AddComponent<LifecycleListener>().setup(delegate
            {
                setQrScannerEnabled(enableQrScanner: true);
            }, delegate
            {
                ARBackground.instance(false).aEx_setEnabled(false);
                setQrScannerEnabled(enableQrScanner: false);
            });
        }

        static void triggerLoginViaBrowser()
        {
            Toast.show("Opening login in your browser..");
            string url = UserManager.getLoginPageUrl(UserManager.Instance.redirectUrlSchemeAfterLogin);
            Application.OpenURL(url);
        }

        /// <summary>
        /// Returns false and logs when the object or its Image is missing. Otherwise it keeps the
        /// colour's RGB and overwrites only the alpha.
        /// </summary>
        static bool setBgTransparency(GameObject jo, float transparency)
        {
            if (jo == null || jo.GetComponent<Image>() == null)
            {
                Log.e("setCardTransparency: passed GO or image was null!");
                return false;
            }

            Color col = jo.GetComponent<Image>().color;
            col.a = transparency;
            jo.GetComponent<Image>().color = col;
            return true;
        }

        /// <summary>
        /// The webcam source and the scanner are always switched together, and the same flag is
        /// also passed to each instance() call.
        /// </summary>
        static void setQrScannerEnabled(bool enableQrScanner)
        {
            WebCamSource.instance(enableQrScanner).aEx_setEnabled(enableQrScanner);
            QrCodeScanner.instance(enableQrScanner).aEx_setEnabled(enableQrScanner);
        }
    }
}
