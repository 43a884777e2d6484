/*
 * Brings a camera connection to the point where the JobWatch plugin runs and the camera is
 * configured for a project slide, and checks the camera password. startConfiguringJobWatchPlugin
 * chains the steps: check the plugin is installed, start it, disable sleep mode, then hand off to
 * configurePluginCameraIfNeeded. That method asks for a slide password and sends the
 * configuration. Each stage broadcasts connecting progress on one event, stepping through 20, 40,
 * 60, 80 and then 100. The failure paths broadcast 100 and pass false to the caller's callback.
 * The two password checkers loop through a password screen until the camera accepts a password or
 * the user cancels.
 */
using System;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;


public static class JobWatchPluginHelper
{


    /// <summary>
    /// A null or empty session fails at once with false and sends no camera request. Otherwise the
    /// chain runs through callbacks, and this method returns before any result arrives.
    /// </summary>
    public static void startConfiguringJobWatchPlugin(SimpleUiScreen ui, CameraWiFiClientConnection camWifiClientConnection, string projectId, string slideId, string cameraJsession, Action<bool> onConnected)
    {
        if (cameraJsession.isNullOrEmpty())
        {
            failToConnect(onConnected);
        }
        else
        {
            // The install check uses a blocking progress entry. Both its success and error
            // callbacks set it to 100.
            ProgressScreen.showProgress("isPluginInstalled_task", 0, true, null);
            camWifiClientConnection.isPluginInstalled(
                                                     installed =>
                                                     {
                                                         // 20 is broadcast as soon as the install state is
                                                         // known, whether or not the plugin is installed.
                                                         EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 20f);
                                                         ProgressScreen.showProgress("isPluginInstalled_task", 100, true, null);
                                                         // A missing plugin goes straight to failToConnect,
                                                         // with no toast or log.
                                                         if (installed)
                                                         {
                                                             // Starting the plugin uses a separate, non-blocking
                                                             // progress entry under its own key.
                                                             ProgressScreen.showProgress("startOrStopPlugin_task", 0, false);
                                                             camWifiClientConnection.startOrStopPlugin(
                                                                                                       true,
                                                                                                       (controlPluginResp) =>
                                                                                                       {
                                                                                                           EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 40f);
                                                                                                           ProgressScreen.showProgress("startOrStopPlugin_task", 100, false);
                                                                                                           // Only a non-null response whose state equals DONE
                                                                                                           // counts as started. A null response or any other
                                                                                                           // state logs, toasts and fails.
                                                                                                           if (controlPluginResp != null && controlPluginResp.state == CameraWiFiClientConnection.DONE)
                                                                                                           {
                                                                                                               // disableSleepMode is called without a callback, so
                                                                                                               // configuration starts as soon as this call returns.
                                                                                                               camWifiClientConnection.disableSleepMode();
                                                                                                               configurePluginCameraIfNeeded(
                                                                                                                                             ui,
                                                                                                                                             camWifiClientConnection,
                                                                                                                                             cameraJsession,
                                                                                                                                             projectId,
                                                                                                                                             slideId,
                                                                                                                                             onConnected
                                                                                                                                            );
                                                                                                           }
                                                                                                           else
                                                                                                           {
                                                                                                               Log.e("Failed to start JobWatch Theta plugin! resp: " + controlPluginResp);
                                                                                                               SimpleUi.UI.Toast.show("Failed to start JobWatch Theta plugin!");
                                                                                                               failToConnect(onConnected);
                                                                                                           }
                                                                                                       },
                                                                                                       e =>
                                                                                                       {
                                                                                                           // A transport error finishes the progress entry and
                                                                                                           // reports failure, then toasts and logs.
                                                                                                           ProgressScreen.showProgress("startOrStopPlugin_task", 100, false);
                                                                                                           failToConnect(onConnected);
                                                                                                           SimpleUi.UI.Toast.show("Failed to start JobWatch Theta plugin!");
                                                                                                           Log.e(e);
                                                                                                       }
                                                                                                      );
                                                         }
                                                         else
                                                         {
                                                             failToConnect(onConnected);
                                                         }
                                                     },
                                                     e =>
                                                     {
                                                         // An error from the install check finishes the
                                                         // blocking progress entry before failing.
                                                         ProgressScreen.showProgress("isPluginInstalled_task", 100, true, null);
                                                         Log.e(e);
                                                         failToConnect(onConnected);
                                                     }
                                                    );
        }
    }



    


    /// <summary>
    /// Shared failure ending. It pushes connecting progress to 100 so listeners see the attempt
    /// end, then passes false to onConnected if it is set.
    /// </summary>
    private static void failToConnect(Action<bool> onConnected)
    {
        EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 100f);
        onConnected.InvokeIfNotNull(false);
    }


    




    /// <summary>
    /// Shows the slide password screen at once, with no isConfigured check and no 60 broadcast. The
    /// entered password is sent with the project, slide and session. Success results go straight to
    /// onCameraConfigured. The error path broadcasts 100 before passing false.
    /// </summary>
    public static void configureRunningPlugin(SimpleUiScreen ui,
                                              CameraWiFiClientConnection camWifiClientConnection,
                                              string cameraJsession,
                                              string projectId,
                                              string slideId,
                                              Action<bool> onCameraConfigured)
    {

        ui.show(new SlidePasswordConfiguration(
                slidePassword =>
                {
                    // 80 is broadcast once a slide password has been entered, before the
                    // configuration request.
                    EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 80f);
                    camWifiClientConnection.configureCamera(
                                                            projectId,
                                                            slideId,
                                                            slidePassword,
                                                            cameraJsession,
                                                            onCameraConfigured,
                                                            e =>
                                                            {
                                                                EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 100f);
                                                                onCameraConfigured.InvokeIfNotNull(false);
                                                                Log.e(e);
                                                            }
                                                           );
                },
                () =>
                {
                    // Cancelling here reports false with no progress broadcast.
                    SimpleUi.UI.Toast.show("Setup password canceled!");
                    onCameraConfigured.InvokeIfNotNull(false);
                }
               ));
    }

    /// <summary>
    /// onCameraConfigured wraps onConnected so that any configuration result first broadcasts 100,
    /// then forwards the bool, then toasts. The toast also appears when the result is false.
    /// </summary>
    public static void configurePluginCameraIfNeeded(SimpleUiScreen ui,
                                                      CameraWiFiClientConnection camWifiClientConnection,
                                                       string cameraJsession,
                                                      string projectId,
                                                      string slideId,
                                                      Action<bool> onConnected)
    {
        Action<bool> onCameraConfigured = configured =>
        {
            EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 100f);
            onConnected.InvokeIfNotNull(configured);
            SimpleUi.UI.Toast.show("Done with camera configuration!");
        };
        // 60 marks the start of the configuration stage.
        EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 60f);
        // Any successful isConfigured reply leads to the slide password screen; the reply's
        // contents do not change what happens next.
        camWifiClientConnection.isConfigured(isConfiguredResp =>
                                             {
                                                 ui.show(new SlidePasswordConfiguration(
                                                         slidePassword =>
                                                         {
                                                             // 80 is broadcast once a password has been entered,
                                                             // before the configuration request.
                                                             EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 80f);
                                                             camWifiClientConnection.configureCamera(
                                                                                                     projectId,
                                                                                                     slideId,
                                                                                                     slidePassword,
                                                                                                     cameraJsession,
                                                                                                     onCameraConfigured,
                                                                                                     e =>
                                                                                                     {
                                                                                                         // This error path calls onConnected directly rather
                                                                                                         // than the wrapper, so no Done toast is shown.
                                                                                                         EventBus.Broadcast<float>(CameraWiFiClientConnection.EVENT_CONNECTING_PROGRESS, 100f);
                                                                                                         onConnected.InvokeIfNotNull(false);
                                                                                                         Log.e(e);
                                                                                                     }
                                                                                                    );
                                                         },
                                                         () =>
                                                         {
                                                             // Cancel goes through failToConnect, so listeners
                                                             // also receive the 100 broadcast.
                                                             SimpleUi.UI.Toast.show("Setup password canceled!");
                                                             failToConnect(onConnected);
                                                         }
                                                        ));
                                             },
                                             err =>
                                             {
                                                 // An error from isConfigured restarts this method
                                                 // with the same arguments. The 60 broadcast and the
                                                 // check repeat each time the camera returns an
                                                 // error.
                                                 Log.e(err);

                                                 configurePluginCameraIfNeeded(ui, camWifiClientConnection, cameraJsession, projectId, slideId, onConnected);
                                             });
    }

    /// <summary>
    /// Checks the password currently set on the connection. While it is rejected, a password screen
    /// prefilled with password is shown, the entry is set on the connection, and the check runs
    /// again. For example, if the camera rejects the current password and the user then enters one
    /// it accepts: the check fails, the screen opens, setPassword stores the new entry, and the
    /// recursive check passes. onCancel fires only if the user cancels the screen.
    /// </summary>
    public static void checkCameraPassword(SimpleUiScreen ui,
                                            string password,
                                            CameraWiFiClientConnection camWifiClientConnection,
                                            Action<bool> onCameraLivestreamConfigured,
                                            Action onCancel)
    {
        camWifiClientConnection.checkPassword(validPw =>
                                              {
                                                  if (!validPw)
                                                  {
                                                      ui.show(new CameraPasswordUI(
                                                              password,
                                                              camPassword =>
                                                              {
                                                                  camWifiClientConnection.setPassword(camPassword);
                                                                  checkCameraPassword(
                                                                                      ui,
                                                                                      camPassword,
                                                                                      camWifiClientConnection,
                                                                                      onCameraLivestreamConfigured,
                                                                                      onCancel
                                                                                     );
                                                              },
                                                              () =>
                                                              {
                                                                  Log.e("Canceled setting up camera password!");
                                                                  onCancel.InvokeIfNotNull();
                                                              }
                                                             ));
                                                  }
                                                  else
                                                  {
                                                      // An accepted password continues to
                                                      // onCameraPasswordChecked with the same connection.
                                                      onCameraPasswordChecked(camWifiClientConnection, onCameraLivestreamConfigured);
                                                  }
                                              });
    }

    /// <summary>
    /// Shows a toast, then deletes the connection's auth header between a 0 and a 100 update of a
    /// non-blocking progress entry.
    /// </summary>
    private static void onCameraPasswordChecked(CameraWiFiClientConnection camWifiClientConnection, Action<bool> onCameraLivestreamConfigured)
    {
        SimpleUi.UI.Toast.show("camera password checked!");
        ProgressScreen.showProgress("isValidForLivestream_task", 0, false);
        camWifiClientConnection.deleteAuthHeader();
        ProgressScreen.showProgress("isValidForLivestream_task", 100, false);
    }

    /// <summary>
    /// Works like checkCameraPassword but uses the shared CameraWiFiClientConnection.instance().
    /// Each check runs under a blocking progress entry, and onPasswordValid is called once the
    /// camera accepts a password.
    /// </summary>
    public static void checkCameraPasswordV2(SimpleUiScreen ui,
                                        string password,
                                        Action onPasswordValid,
                                        Action onCancel)
    {
        ProgressScreen.showProgress("checkingCameraPassword", 0, true, progressText: "Checking camera password..");
        CameraWiFiClientConnection.instance().checkPassword(validPw =>
                                                            {
                                                                // The progress entry is finished before branching,
                                                                // so it is not left open while the password screen
                                                                // is shown.
                                                                ProgressScreen.showProgress("checkingCameraPassword", 100, true);
                                                                if (!validPw)
                                                                {
                                                                    ui.show(new CameraPasswordUI(
                                                                            password,
                                                                            camPassword =>
                                                                            {
                                                                                // A blank entry falls back to the password passed
                                                                                // into this call. Submitting an empty field
                                                                                // therefore retries the previous password instead of
                                                                                // setting an empty one.
                                                                                if (camPassword.isNullOrEmpty())
                                                                                {
                                                                                    camPassword = password;
                                                                                }
                                                                                CameraWiFiClientConnection.instance().setPassword(camPassword);
                                                                                // The recursive call reopens the progress entry at 0
                                                                                // and checks the chosen password.
                                                                                checkCameraPasswordV2(ui, camPassword, onPasswordValid, onCancel);
                                                                            },
                                                                            () =>
                                                                            {
                                                                                onCancel.InvokeIfNotNull();
                                                                            }
                                                                           ));
                                                                }
                                                                else
                                                                {
                                                                    onPasswordValid.InvokeIfNotNull();
                                                                }
                                                            }
                                                           );
    }



}
