/*
 * Uploads a local project to the server and handles the server's answer. startUploadingJWProject
 * prepares the project, and holoPreparedForUploadListener checks the assets and posts the project
 * JSON. handleUploadResponse then branches on the response: success syncs the local project with
 * the returned one; a rejected merge leads to a three-way merge or a keep-version dialog; an
 * ambiguous target group asks the user to pick a group and resubmits; other errors set an error
 * status. Merges and version choices loop back through retryHoloUpload, which re-enters the same
 * listener and then refreshes offline assets. One Action<bool> callback is threaded through the
 * steps, and the Project's status, slide container and modifiedAt are changed in place along the
 * way.
 */
using System;
using System.Linq;
using UcGoogleAnalytics;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UploadHoloV3
{
    /// <summary>
    /// Entry point, called as an extension on a Project. The listener built below runs once
    /// preparation succeeds. If preparation fails, the caller's callback gets false and the project
    /// status is left as it is.
    /// </summary>
    public static void startUploadingJWProject(this Project proj, Action<bool> onHoloUploadedSucc = null)
    {
        if (!proj.isStatusUploading())
        {
            Log.e("proj.status=" + proj.status);
        }

        UnityAction preparedListener = holoPreparedForUploadListener(proj, onHoloUploadedSucc);

        // The slide container is read from the project at call time, so the project must already
        // hold its loaded container.
        HoloUploadLogicV2.prepareHoloForUpload(proj, proj.getSlideContainer(), preparedListener, delegate
        {
            onHoloUploadedSucc.InvokeIfNotNull(false);
        });
    }

    /**
     * This method is called when the server request finished. It handles the server response and retries the upload,
     * change the project locally or calls the callback function
     * 
     * @param projToUpload
     * @param onHoloUploadedSucc
     * @return
     */
    private static UnityAction holoPreparedForUploadListener(Project projToUpload, Action<bool> onHoloUploadedSucc)
    {
        // The returned delegate captures the project and the callback. retryHoloUpload builds a
        // new one around a wrapped callback, so the same check-and-upload sequence serves both the
        // first upload and every retry.
        return delegate
        {
            // Uploading the project JSON only makes sense once every asset of the container is on
            // the server; otherwise the upload stops here with an error status and false.
            if (!HoloUploadLogicV2.allAssetsUploaded(projToUpload.getSlideContainer()))
            {
                projToUpload.setStatusToUploadError("Upload error, please try again");

                // skippable; sends debug code to rollbar:
                sendDebugCodeToRollbar(projToUpload);
                onHoloUploadedSucc.InvokeIfNotNull(false);
                return;
            }

            // Refreshes the project's JSON from its current in-memory state before it is posted,
            // so edits made during preparation or merging are included.
            projToUpload.updateJson();

            HoloUploadLogicV2.uploadHoloProject(projToUpload, delegate (HoloResponse resp)
            {
                // When the server omits currentUserRights, the local value is copied into the
                // response. Later steps that copy resp.data onto the project then carry the rights
                // forward instead of an empty value.
                if (resp != null && resp.data != null && resp.data.currentUserRights == null)
                {
                    Log.e("server response: project.currentUserRights is empty ");
                    resp.data.currentUserRights = projToUpload.currentUserRights;
                }

                // The progress bar is set to 100 for the project's task before the response is
                // evaluated, whatever its outcome.
                ProgressScreen.showProgress(projToUpload.getProjectTaskName(), 100);
                handleUploadResponse(projToUpload, onHoloUploadedSucc, resp);
            });
        };
    }

    /// <summary>
    /// Dispatches on resp.status. A null response or status counts as a creation error. "warning"
    /// or "error" with code projectMergeRejected starts merge handling. Any other "error" is either
    /// the group-choice case or a plain failure. "success" syncs the project. A status matching
    /// none of these, such as "warning" with another code, falls through every branch, so neither
    /// the status nor the callback is touched here.
    /// </summary>
    private static void handleUploadResponse(Project projToUpload, Action<bool> onHoloUploadedSucc, HoloResponse resp)
    {
        if (resp == null || resp.status == null)
        {
            processHoloCreationError(projToUpload, resp);
            onHoloUploadedSucc.InvokeIfNotNull(false);
        }
        else if ((resp.status == "warning" || resp.status == "error") && resp.code == "projectMergeRejected")
        {
            // mergeInfoIsValid ends up true only when resp.data is present and the online project
            // is a collab project. Starting at true and and-ing each condition keeps
            // isCollabProject from being called on null data.
            bool mergeInfoIsValid = true;
            mergeInfoIsValid &= resp.data != null;
            if (mergeInfoIsValid) // resp data is not null
            {
                mergeInfoIsValid &= resp.data.isCollabProject();
            }

            // if our local project is already a collab project then we cannot upgrade it of course, so dont' give that option
            if (projToUpload.isCollabProject() || mergeInfoIsValid)
            {
                tryDoMergeLogic(projToUpload, onHoloUploadedSucc, resp);
            }

            // if the project is not a collab project, we show the upgrade dialog
            else
            {
                showUpgradeToCollabProjectDialogV2(projToUpload, onHoloUploadedSucc, resp);
            }
        }
        else if (resp.status.Equals("error"))
        {
            // The server could not decide which group the project belongs to. The user picks one
            // from resp.errorData, and the upload is resent with that group id and the company id
            // from the same error data.
            if (!string.IsNullOrEmpty(resp.error_v2) && resp.error_v2 == "ambiguous_target_group")
            {
                SimpleUiScreen ui = SimpleUiScreen.getOrAddScreen("Choose Groups");
                ui.show(new ChooseGroupUi(resp.errorData, delegate (GroupDetail selectedGroup)
                {
                    // The group screen is closed and the status set back to uploading before the
                    // second request, so the project shows as uploading while it waits.
                    ui.cancelAndCloseScreen();
                    projToUpload.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);

                    HoloUploadLogicV2.uploadHoloProjectWithGroup(projToUpload, UserManager.Instance.loggedInUser.userId,
                        selectedGroup.id, resp.errorData.details.companyId,
                        delegate (HoloResponse secondResponse)
                        {
                            // The second response goes through this same method, so it can again
                            // succeed, fail or ask for a group.
                            handleUploadResponse(projToUpload, onHoloUploadedSucc, secondResponse);
                        });
                }));
            }
            else
            {
                processHoloCreationError(projToUpload, resp);
                onHoloUploadedSucc.InvokeIfNotNull(false);
            }
        }
        else if (resp.status.Equals("success"))
        {
            AnalyticsHelper.TrackScreenEvent("TourUploadHelper", "jw-holo uploaded", string.Empty);
            // The project returned by the server becomes the source of values for the local
            // project. The callback fires with true only after the local status has been synced.
            Project uploadedHoloProject = resp.data;
            processSuccessfulProjectUpload(projToUpload, uploadedHoloProject, delegate
            {
                onHoloUploadedSucc.InvokeIfNotNull(true);
            });
        }
    }

    private static GameObject createMoreInfoGO(SimpleUiFactory f, string text)
    {
        GameObject questionMark = f.newImage("UcSimpleUi/SimpleUi/Icons/white/ic_help_white", .12f, delegate (GameObject gameObject2)
        {
            TransparentOverlay.showOverlay(delegate (SimpleUiScreen o_ui, SimpleUiFactory o_f, GameObject o_target)
            {
                o_target.aEx_addChild(f.newTextCaption(text, Color.white));
            });
        });

        Image image = questionMark.aEx_GetOrAddComponent<Image>();
        image.color = f.usedColors.colorPrimary;
        return questionMark;
    }

    private static void SetTextColorForButton(GameObject button, Color color)
    {
        Text txt = button.GetComponentInChildren<Text>();
        if (txt != null)
            txt.color = color;
    }

    /**
     * This method will create a dialog box with the message with the options: 
     * upgrade to premium or
     * discard new changes  
     * 
     * @param projToUpload
     * @param onHoloUploadedSucc
     * @param resp
     */
    [Obsolete("use V2", true)]
    internal static void showUpgradeToCollabProjectDialog(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();
        // show infobox with collab upgrade options
        DialogBoxOverlay.showOverlay(delegate (SimpleUiScreen sui, SimpleUiFactory sf, GameObject starget)
        {
            GameObject verticalOuterRoot = starget.aEx_addChild(sf.newVerticalPanel());

            string mainTitleText = "Warning";
            string topText =
                "A <b>new online version has been saved</b> while you have been editing this project.";
            string underTopText =
                "To <b>automatically keep all changes</b> of both versions and allow collaboration in the future, please <b>upgrade your project</b>.";

            verticalOuterRoot.aEx_addChild(sf.newTextCaption(mainTitleText));
            verticalOuterRoot.aEx_addChild(sf.newText(topText));
            verticalOuterRoot.aEx_addChild(sf.newText(underTopText));

            GameObject upgradeButtonRow = verticalOuterRoot.aEx_addChild(sf.newHorizontalPanel());

            GameObject upgradeButton = upgradeButtonRow.aEx_addChild(sf.newButton(
                "UPGRADE PROJECT TO COLLABORATION", 1f, f.usedColors.colorAccent, delegate (GameObject gameObject2)
            {
                ShareHelper.openUrl(UcHoloplayer.Constants.pricingPageUrl, false);
                // Sets an upload error after opening the pricing page, because the project is not
                // uploaded in this branch; the callback is not invoked.
                projToUpload.setStatusToUploadError("Upload failed. Please try again");
                sui.saveAndCloseScreen();
            }));

            verticalOuterRoot.aEx_addChild(upgradeButtonRow);


            string underButtonText =
                "Don't want to upgrade? Please choose which version to keep. The other version will be deleted:\n";
            verticalOuterRoot.aEx_addChild(sf.newText(underButtonText));

            // Show online button line + question mark
            GameObject onlineVersionButtonRow = verticalOuterRoot.aEx_addChild(sf.newHorizontalPanel());

            GameObject onlineVersionButton = sf.newButton(
                "KEEP ONLINE VERSION", delegate (GameObject gameObject2)
                {
                    showOnlineVersionDialogBox(projToUpload, onHoloUploadedSucc, resp);
                });

            GameObject onlineVersionHelp =
                createMoreInfoGO(sf, "Your current changes will be undone and the online saved version will be kept.");

            onlineVersionButtonRow.aEx_addChild(onlineVersionButton);
            onlineVersionButtonRow.aEx_addChild(sf.newPlaceholder(.1f));
            onlineVersionButtonRow.aEx_addChild(onlineVersionHelp);
            verticalOuterRoot.aEx_addChild(onlineVersionButtonRow);

            // Show my version button line + question mark
            GameObject myVersionButtonRow = verticalOuterRoot.aEx_addChild(sf.newHorizontalPanel());

            GameObject myVersionButton = sf.newButton(
                "KEEP MY VERSION", delegate (GameObject gameObject2)
                {
                    showMyVersionDialogBox(projToUpload, onHoloUploadedSucc, resp);
                });


            GameObject myVersionHelp =
                createMoreInfoGO(sf, "Any changes in the online version will be lost and your version is saved instead.");

            myVersionButtonRow.aEx_addChild(myVersionButton);
            myVersionButtonRow.aEx_addChild(sf.newPlaceholder(.1f));
            myVersionButtonRow.aEx_addChild(myVersionHelp);
            verticalOuterRoot.aEx_addChild(myVersionButtonRow);

            starget.aEx_GetOrAddComponent<OnCancelListener>().onCancel = delegate
            {
                projToUpload.setStatusToUploadError("Upload failed. Please try again");
                return true;
            };
        });
    }

    /// <summary>
    /// Confirmation step for keeping the local version. Confirming overwrites online changes
    /// through OnKeepMyVersionClicked. Cancel only sets an upload error status and does not invoke
    /// the callback.
    /// </summary>
    private static void showMyVersionDialogBox(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        string text = "Are you sure you want to <b>overwrite the online version</b>?\n\n";
        text +=
            "When keeping your version all your changes saved in the online version will be deleted and <b>your version will be uploaded instead</b>.";

        DialogBoxOverlayV2.showWithTwoOptions("Keep my version", text,
            "DELETE ONLINE CHANGES", delegate
            {
                OnKeepMyVersionClicked(projToUpload, onHoloUploadedSucc, resp);
            }, "CANCEL",
            delegate { projToUpload.setStatusToUploadError("Upload failed. Please try again"); });
    }

    /// <summary>
    /// Confirmation step for keeping the online version. Confirming discards local changes through
    /// OnKeepOnlineVersionClicked. Cancel sets an upload error status without invoking the
    /// callback.
    /// </summary>
    private static void showOnlineVersionDialogBox(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        string text = "Are you sure you want to <b>lose all your changes</b> made in JobWalk App?\n\n";
        text +=
            "When <b>keeping the online version</b> all your changes will be deleted and the online version will be kept.";

        DialogBoxOverlayV2.showWithTwoOptions("Keep online version", text,
            "DELETE MY CHANGES",
            delegate { OnKeepOnlineVersionClicked(projToUpload, onHoloUploadedSucc, resp); },
            "CANCEL",
            delegate { projToUpload.setStatusToUploadError("Upload failed. Please try again"); }
        );
    }

    /// <summary>
    /// Builds the upgrade-or-choose dialog from the "UpgradeCollabProjectUI" prefab. Each button is
    /// found by name through a UiInjectionLinkMap, so renaming an element in the prefab silently
    /// detaches its handler from the string here.
    /// </summary>
    internal static void showUpgradeToCollabProjectDialogV2(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        SimpleUiScreen uiScreen = SimpleUiScreen.getOrAddScreen("UpgradeToCollabScreen");
        uiScreen.show("UpgradeToCollabProjectDialogV2", delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject holoUpgradeUI =
                target.gameObject.aEx_addChild(IO.loadPrefab("UpgradeCollabProjectUI", false));

            UiInjectionLinkMap uiInjection = UiInjectionsExtensions.createUiInjectionLinkMap(holoUpgradeUI);


            // Setup Upgrade Project Button
            uiInjection.setupButton("UpgradeProjectToCollaboration", delegate
            {
                // Upgrading happens outside the app, so the upload is marked failed, and the
                // screen is saved, closed and its GameObject destroyed; the callback is not
                // invoked on this path.
                ShareHelper.openUrl(UcHoloplayer.Constants.pricingPageUrl, false);
                projToUpload.setStatusToUploadError("Upload failed. Please try again");
                uiScreen.saveAndCloseScreen();
                uiScreen.aEx_destroyGameObject();
            });

            // Setup Keep Online Version Button
            uiInjection.setupButton("KeepOnlineVersion", delegate { showOnlineVersionDialogBox(projToUpload, onHoloUploadedSucc, resp); });

            // Setup Online Version Question Button (help Image)
            uiInjection.setupButton("OnlineVersionQuestion", delegate
            {
                DialogBoxOverlayV2.showInfo("Online version",
                    "Your current changes will be undone and the online saved version will be kept.",
                    "OK", delegate { });
            });

            // Setup Keep My Version Button
            uiInjection.setupButton("KeepMyVersion", delegate { showMyVersionDialogBox(projToUpload, onHoloUploadedSucc, resp); });

            // Setup My Version Question Button (help Image)
            uiInjection.setupButton("MyVersionQuestion", delegate
            {
                DialogBoxOverlayV2.showInfo("Keep My Version",
                    "Any changes in the online version will be lost and your version is saved instead.",
                    "OK", delegate { });
            });
        }, false);
    }

    /// <summary>
    /// Keeping the local version means resubmitting it as if it were newer than the server copy.
    /// Taking the server's modifiedAt makes the retried upload look based on the latest online
    /// state. When resp.data is null, the date is left unchanged and the retry still runs.
    /// </summary>
    private static void OnKeepMyVersionClicked(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        // set the modified date to the modified date that the server sent so the local and online projects are in sync again
        if (resp.data != null)
            projToUpload.modifiedAt = resp.data.modifiedAt;
        retryHoloUpload(projToUpload, onHoloUploadedSucc);
    }

    /// <summary>
    /// Replaces the local project with the online one while keeping the local status and zip size.
    /// Then it downloads the online slide container into the project folder, and after that the
    /// assets it needs.
    /// </summary>
    private static void OnKeepOnlineVersionClicked(Project projToUpload, Action<bool> onHoloUploadedSucc,
        HoloResponse resp)
    {
        Log.e("OnKeepOnlineVersionClicked, for the sake of backup for proj: " + projToUpload + ", fileUrl: " +
              projToUpload.fileUrl);
        // Without online data there is nothing to switch to, so the flow ends with an upload error
        // and false.
        if (resp.data == null)
        {
            projToUpload.setStatusToUploadError("Upload failed. Please try again");
            onHoloUploadedSucc.InvokeIfNotNull(false);
            return;
        }
        // The local container is dropped first so it cannot be kept in place of the online one; it
        // is set again only from the downloaded container.
        projToUpload.setSlideContainer(null);

        // Keep the online project but with the current local status
        Project onlineProject = resp.data;
        // status and projectZipSize are copied onto the online project before updateProjectValues,
        // so those two fields keep their local values after the project takes over the online
        // values.
        onlineProject.status = projToUpload.status;
        onlineProject.projectZipSize = projToUpload.projectZipSize;

        projToUpload.updateProjectValues(onlineProject);
        LoadProjectExtension.downloadSlideContainer(projToUpload,
            LoadProjectExtension.getProjectFolder(projToUpload), delegate (SlideContainer sc)
            {
                projToUpload.setSlideContainer(sc);
                downloadNeededAssetsAfterMerge(projToUpload, onHoloUploadedSucc);
            },
            delegate { TransparentOverlay.showOverlay(TourManager.OnWrongProjectVersion); });
    }

    /// <summary>
    /// Wraps doMergeLogic so that an exception thrown while it runs on this call stack leaves the
    /// project in PendingMerge with a message, and reports false once that status is set.
    /// </summary>
    private static void tryDoMergeLogic(Project projToUpload, Action<bool> onHoloUploadedSucc, HoloResponse resp)
    {
        try
        {
            // WHEN A PROJECT GOES TO FAST TO THE MERGE_PROJECTS_STEP THEN AND IS NOT UPLOADING YET, THE PROJECT WILL CRASH,
            // BECAUSE THE STATUS IS NOT UPLOADING, IT CAN SKIP THIS STEP BECAUSE THERE WERE NO ASSETS TO UPLOAD
            if (!projToUpload.isStatusUploading())
            {
                Log.e("project status must be uploading before doing merge, but instead: " + projToUpload.status);
            }

            doMergeLogic(projToUpload, resp, onHoloUploadedSucc);
        }
        catch (Exception e)
        {
            Log.e("error while merging: " + e);
            projToUpload.setStatus(HoloStatus.PendingMerge, "Merging failed. Try again later...",
                delegate { onHoloUploadedSucc.InvokeIfNotNull(false); /* upload failed */ });
        }
    }

    /// <summary>
    /// Three-way merge of the base version, the local project and the online project. First the
    /// project fields are merged, then the online slide container is downloaded into a mergeFolder
    /// subfolder of the project folder. The slide containers are merged only after a base container
    /// is found locally or downloaded. The MergeManager m is passed through both merge steps and
    /// into the conflict UI. onlineProjectResp.mergeData is dereferenced without a null check.
    /// </summary>
    internal static void doMergeLogic(Project localProject, HoloResponse onlineProjectResp,
        Action<bool> onHoloUploadedSucc)
    {
        LastEditor lastEditor = onlineProjectResp.mergeData.lastEditor;
        // The status is set to Merging before any merge work starts.
        localProject.setStatus(HoloStatus.Merging);

        MergeManager m = new MergeManager();

        Project onlineProject = onlineProjectResp.data;
        //don't serialize directly b/c it would mess up the "datalocalpath" field of the container , e.g.
        Project baseProject = localProject.loadBaseVersionOfProjectFromJsonFile();
        if (baseProject == null)
        {
            Log.e("base project is null: " + localProject + ",baseVersionURL=" + localProject.fileUrl);
            localProject.setStatusToUploadError("Merging process failed");
            onHoloUploadedSucc.InvokeIfNotNull(false);
            return;
        }

        // A false result only means no project-level merge was needed; it is logged and the
        // container merge still runs.
        if (!baseProject.merge(localProject, onlineProject, m))
        {
            Log.e("The server reported a merge confl. but the project merge said that no merge was needed");
        }


        // The online container gets its own folder so its files do not overwrite the local
        // project's files during the merge.
        FileX mergeFolder = new FileX(LoadProjectExtension.getProjectFolder(localProject), "/mergeFolder");
        mergeFolder.createDirIfNeeded();

        LoadProjectExtension.downloadSlideContainer(onlineProject, mergeFolder, delegate (SlideContainer onlineSlideContainer)
        {
            if (onlineSlideContainer == null)
            {
                Log.e("online slide container is null");
                localProject.setStatus(HoloStatus.PendingMerge, "Merging process failed", delegate { onHoloUploadedSucc.InvokeIfNotNull(false); });
                return;
            }

            SlideContainer localSlideContainer = localProject.getSlideContainer();

            // Containers from a newer format are refused. Log.e must return an exception for it to
            // be thrown here, and the throw comes after PendingMerge has been set, which reports
            // false.
            if (onlineSlideContainer.settings != null && !onlineSlideContainer.settings.hasSupportedVersionNumber())
            {
                localProject.setStatus(HoloStatus.PendingMerge, "The project version is not supported by this application!\nPlease update your application first to continue", delegate { onHoloUploadedSucc.InvokeIfNotNull(false); });
                throw Log.e("Online SlideContainer version number isn't supported");
            }

            // The base container is read from a local JSON file first; only when that is missing
            // is it downloaded into the base project's own base-version folder.
            SlideContainer baseSlideContainer = localProject.loadBaseVersionOfSlideContainerFromJsonFile();

            if (baseSlideContainer == null)
            {
                /*
                 * there was no local base file, so download the base version from the server
                 */

                baseProject.downloadSlideContainer(baseProject.getBaseVersionFolder(), delegate (SlideContainer baseSlideContainer2)
                {
                    if (baseSlideContainer2 == null)
                    {
                        Log.e("base slide container is null");
                        localProject.setStatus(HoloStatus.PendingMerge, "Merging process failed", delegate { onHoloUploadedSucc.InvokeIfNotNull(false); }
                        );
                        return;
                    }

                    // All three containers are cloned through JSON, so merging works on copies and
                    // the live local container is not modified until the merge is finalized.
                    mergeSlideContainerV2(localProject, onlineProject,
                        m.cloneViaJson(localSlideContainer), m.cloneViaJson(onlineSlideContainer),
                        m.cloneViaJson(baseSlideContainer2), lastEditor, m, onHoloUploadedSucc
                    );
                }, delegate { TransparentOverlay.showOverlay(TourManager.OnWrongProjectVersion); }
                );
            }
            else
            {
                mergeSlideContainerV2(localProject, onlineProject, m.cloneViaJson(localSlideContainer),
                    m.cloneViaJson(onlineSlideContainer), m.cloneViaJson(baseSlideContainer), lastEditor, m,
                    onHoloUploadedSucc);
            }
        }, delegate { TransparentOverlay.showOverlay(TourManager.OnWrongProjectVersion); });
    }

    [Obsolete("use V2, this one doesn't support Project format 2.5", true)]
    private static void mergeSlideContainer(Project localProject, Project onlineProject,
        SlideContainer localSlideContainer,
        SlideContainer onlineSlideContainer, SlideContainer baseSlideContainer, LastEditor lastEditor,
        MergeManager m, Action<bool> onHoloUploadedSucc)
    {
        SlideContainerMergeable local = new SlideContainerMergeable(localSlideContainer);
        SlideContainerMergeable baseMergeable = new SlideContainerMergeable(baseSlideContainer);
        SlideContainerMergeable online = new SlideContainerMergeable(onlineSlideContainer);

        if (!baseMergeable.merge(local, online, m))
        {
            Log.e("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
        }

        if (m.hasMergeConflicts())
        {
            // user interaction needed
            SimpleUiScreen.getOrAddScreen("MergeUi").show(
                new MergeConflictUIV2(localProject, m, lastEditor, delegate
                {
                    baseSlideContainer = baseMergeable.finalizeSCMerge();
                    localProject.setSlideContainer(baseSlideContainer);
                    onMergeDone(localProject, onHoloUploadedSucc, onlineProject);
                }));
        }
        else // no user interaction needed
        {
            baseSlideContainer = baseMergeable.finalizeSCMerge();
            localProject.setSlideContainer(baseSlideContainer);
            onMergeDone(localProject, onHoloUploadedSucc, onlineProject);
        }
    }

    /// <summary>
    /// Runs the container pre-processing first, and only in its completion delegate wraps the three
    /// containers as mergeables and merges local and online changes into the base copy.
    /// </summary>
    private static void mergeSlideContainerV2(Project localProject, Project onlineProject,
        SlideContainer localSlideContainer,
        SlideContainer onlineSlideContainer, SlideContainer baseSlideContainer, LastEditor lastEditor,
        MergeManager m, Action<bool> onHoloUploadedSucc)
    {
        MergeExtensions.preProcessContainersForMerge(baseSlideContainer, localSlideContainer, onlineSlideContainer, m, delegate
        {
            SlideContainerMergeable local = new SlideContainerMergeable(localSlideContainer);
            SlideContainerMergeable baseMergeable = new SlideContainerMergeable(baseSlideContainer);
            SlideContainerMergeable online = new SlideContainerMergeable(onlineSlideContainer);

            // As at project level, a false result is only logged; finalization still happens.
            if (!baseMergeable.merge(local, online, m))
            {
                Log.e("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
            }

            // With conflicts, the MergeConflictUIV2 screen lets the user resolve them through the
            // shared MergeManager; finalizing runs only when that UI calls back. Without conflicts
            // it runs at once.
            if (m.hasMergeConflicts())
            {
                // user interaction needed
                SimpleUiScreen.getOrAddScreen("MergeUi").show(
                    new MergeConflictUIV2(localProject, m, lastEditor, delegate
                    {
                        // finalizeSCMerge yields the merged container, which replaces the
                        // project's container before the retry uploads it.
                        baseSlideContainer = baseMergeable.finalizeSCMerge();
                        localProject.setSlideContainer(baseSlideContainer);
                        onMergeDone(localProject, onHoloUploadedSucc, onlineProject);
                    }));
            }
            else // no user interaction needed
            {
                baseSlideContainer = baseMergeable.finalizeSCMerge();
                localProject.setSlideContainer(baseSlideContainer);
                onMergeDone(localProject, onHoloUploadedSucc, onlineProject);
            }

        });
    }

    /// <summary>
    /// After merging, the local project takes the server's modifiedAt so the next upload is treated
    /// as based on the current online version, and is then submitted again.
    /// </summary>
    private static void onMergeDone(Project localProject, Action<bool> onHoloUploadedSucc, Project onlineProject)
    {
        // set the modified date to the modified date that the server sent so the local and online projects are in sync again
        localProject.modifiedAt = onlineProject.modifiedAt;
        retryHoloUpload(localProject, onHoloUploadedSucc);
    }

    /// <summary>
    /// Resubmits the project through the same prepare and listener steps as the first upload. A
    /// successful retry is followed by downloading the assets the merged or replaced project now
    /// refers to, and true is reported only after that. A retry that is rejected again passes
    /// through handleUploadResponse and can lead to another merge or dialog.
    /// </summary>
    private static void retryHoloUpload(Project localProject, Action<bool> onHoloUploadedSucc)
    {
        localProject.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
        HoloUploadLogicV2.prepareHoloForUpload(localProject, localProject.getSlideContainer(),
            holoPreparedForUploadListener(localProject, delegate (bool succ)
            {
                if (succ) downloadNeededAssetsAfterMerge(localProject, onHoloUploadedSucc);
                else onHoloUploadedSucc.InvokeIfNotNull(false);
            }), delegate { onHoloUploadedSucc.InvokeIfNotNull(false); });
    }

    private static void downloadNeededAssetsAfterMerge(Project localProject, Action<bool> onHoloUploadedSucc)
    {
        // The status switches to Downloading; the callback given here receives the final result of
        // the whole upload chain.
        localProject.setStatus(HoloStatus.Downloading, "Updating offline assets...");


        // The queue runs on the shared download scheduler and is registered in the download queue
        // pool below, so it can be found and aborted from outside.
        TaskQueueV3<bool> downloadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance().getDownloadTaskScheduler());

        // With the Wi-Fi-only setting on, a change to a mobile data connection aborts all queued
        // downloads, removes the project's queue from the pool and sets a download error; the
        // callback is not invoked on that path.
        if (JobWalkSettings.getUploadSettingsWiFiOnlyEnabled())
        {
            HoloUploadHelper.addEventListenerOnInetChangedOnDataMode(localProject, delegate
            {
                TaskQueueV3<bool> modalDownloadQueue = downloadQueue;
                modalDownloadQueue.AbortAndCancelAllTasks();

                HoloUploadHelper.instance().removeQueueFromUploadQueuePool(localProject);
                localProject.setStatusToDownloadError(
                    "Download cancelled.\nVELVATRO is using mobile carrier network.\nPlease connect to internet via WiFi or disable \"Upload/Download via WiFi only\" in VELVATRO's settings.");
            });
        }


        HoloUploadHelper.instance().addToDownloadQueuePool(localProject, downloadQueue);
        // On an exception, the remaining tasks are aborted, a download error is set and false is
        // reported; completion reports true.
        localProject.downloadSelectedAssetsProject(downloadQueue, delegate (Exception e)
        {
            downloadQueue.AbortAndCancelAllTasks();
            Log.e(e);
            localProject.setStatusToDownloadError("Project was not fully downloaded");
            onHoloUploadedSucc.InvokeIfNotNull(false);
        }, true, delegate
       {
           onHoloUploadedSucc.InvokeIfNotNull(true);
       });
    }

    /// <summary>
    /// Uploads the unzipped slide container file as application/json and logs either the resulting
    /// URL or the error message. Nothing else depends on its result.
    /// </summary>
    private static void sendDebugCodeToRollbar(Project projToUpload)
    {
        HoloRestHelper.uploadFileV2(projToUpload.getSlideContainerFileUnzipped(), "application/json", delegate (string uploadUrl, string md5hash)
        {
            Log.e("Project " + projToUpload + " Debug Code URL: " + uploadUrl);
        }, delegate (string errorMessage)
        {
            Log.e("Failed getting debug code for project " + projToUpload + "; Message: " + errorMessage);
        });
    }

    /// <summary>
    /// Brings the local project in line with the server copy after a successful upload. When the
    /// project is in the wrong folder or the server assigned a different id, it adopts the server
    /// id and moves its files. Otherwise it clears the local paths of the container's files so they
    /// are not synced again.
    /// </summary>
    private static void processSuccessfulProjectUpload(Project holoProj, Project uploadedHoloProject,
        Action onStatusSynced)
    {
        if (!holoProj.isInTheCorrectFolder() || uploadedHoloProject.id != holoProj.id)
        {
            holoProj.id = uploadedHoloProject.id;
            holoProj.moveHoloFilesToCorrectFolderV2();
        }
        else
        {
            holoProj.getSlideContainer().resetAllLocalPathesToNull(); // Set all FileContainers localpath to null so it doesn't get resyncronded
        }

        // The server copy gets the local status and zip size so that updateProjectValues below
        // does not replace them with the server's values.
        uploadedHoloProject.status = holoProj.status;
        uploadedHoloProject.projectZipSize = holoProj.projectZipSize;

        // The remaining steps wait for updateStatus to finish. Only then is the container dropped,
        // the server values copied in and the status set to synced, before the caller is told.
        ProjectStatusExtensions.updateStatus(holoProj.getSlideContainer(), holoProj, delegate
        {
            holoProj.setSlideContainer(null); // reset the SlideContainer
            holoProj.updateProjectValues(uploadedHoloProject);
            holoProj.setStatusToSynced();
            onStatusSynced.InvokeIfNotNull();
        });
    }

    /// <summary>
    /// Records a failed upload in analytics and chooses the error status. A null response counts as
    /// a connection error.
    /// </summary>
    private static void processHoloCreationError(Project projFailedToUpload, HoloResponse resp)
    {
        AnalyticsHelper.TrackScreenEvent("TourUploadHelper", "upload jw-holo failed", string.Empty);

        if (resp == null)
        {
            Log.e("failed uploading proj. " + projFailedToUpload + ", and resp is null");
            projFailedToUpload.setStatusToUploadError(
                "Uploading project failed. Connection error, please try again later");
            return;
        }

        // When the server gives no error code, "Upload failed" is used, both for logging and for
        // the credit-limit check below.
        string err = resp != null && resp.error != null ? resp.error : "Upload failed";

        Log.e("resp.err: " + resp.error + ", resp.msg: " + resp.message);
        // The status is changed only for a logged-in user whose project status is at or past
        // TOUR_STATUS_UPLOADING in the enum's order; otherwise this method only logs, and the
        // project keeps its current status.
        if ((UserManager.Instance.isUserLoggedIn()) && projFailedToUpload.status >= HoloStatus.TOUR_STATUS_UPLOADING)
        {
            Log.e("failed uploading tour: " + projFailedToUpload + " for user: " + UserManager.Instance.loggedInUser +
                  ",respErr: "+resp.error+",with errMsg: " + err);

            // The credit-limit error gets its own status text and a dialog offering to send a
            // support mail.
            if (resp != null && err.Equals("not_enough_credits_error"))
            {
                projFailedToUpload.setStatusToUploadError("Upload Error: Premium Holo Limit reached");

                SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();

                DialogBoxOverlayV2.show("Premium Holo Limit reached",
                    "It seems that you reached your Premium Holo Limit. Please contact support@vendor.example to extend your Premium Holo Limit. Or Login to your Zenterio account online to delete old Premium Holos.",
                    "Send Mail", delegate
                    {
                        ShareHelper.sendMail("support@vendor.example", "I reached my Premium Holo Limit");
                    });
            }
            else
            {
                // Any other error's message comes from HoloRestErrorHandling, with the given
                // fallback text.
                projFailedToUpload.setStatusToUploadError(
                    HoloRestErrorHandling.getErrMessageFromResp(projFailedToUpload, resp,
                        "Uploading project failed try again later"));
            }
        }
    }
}
