/*
 * Builds the project-details form from a prefab, binds the name, client, area, unit and address
 * inputs to fields of this screen, and validates them as the text changes. The constructor copies
 * values from an existing project, if one is given, and starts an asynchronous lookup of the
 * remaining subscription area; sqftLeftOnline is filled only when that lookup succeeds. The area
 * is always stored in square feet and is converted from square metres when the dropdown says so.
 * On Upload every field is checked again, a warning dialog appears when the known remaining area
 * is smaller than the entered area, and the form values are then written to a new or the existing
 * project and handed to OnProjectUpdated.
 */
#define DEBUG
#undef DEBUG

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

using UcHoloplayer.DataModel;
using static UcHoloplayer.HoloRestHelper;

using RenraVo.SimpleUi;
using static RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2;
using static Log;
using static ZentaFen.TourManager;
using UcGoogleAnalytics;
using JalmeRia;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UcHoloplayer;
using UcHoloplayer.UI;

public class UploadProjectUIV2 : UiScreen
{
    /// <summary>
    /// Receives the project and its slide container after a successful save, on both the
    /// new-project and the existing-project path.
    /// </summary>
    private Action<Project, SlideContainer> OnProjectUpdated;

    private string projName;

    /// <summary>
    /// Square feet per square metre. For example, 100 entered in sq m is stored as (long)1076.391 =
    /// 1076.
    /// </summary>
    private const float SQ_METER_TO_SQ_FOOT_FACTOR = 10.76391f;

    private string clientName;
    /// <summary>
    /// Area in square feet, which is the unit written to the project. validateArea overwrites it on
    /// every check, and for a new project it stays 0 until the first check.
    /// </summary>
    private long sqrftUse = 0;
    /// <summary>
    /// Raw text of the area field. validateArea parses it again each time, so the unit selected at
    /// that moment decides whether it is converted.
    /// </summary>
    private string sqrftUseString;
    private string address;

    /// <summary>
    /// Null when a new project is being created. Otherwise it is the project being edited: it
    /// receives the form values on save and is marked with an upload error on cancel.
    /// </summary>
    private Project oldProject;
    private ThemeColorEnforcer nameBorderColorEnforcer;
    private ThemeColorEnforcer areaBorderColorEnforcer;
    private ThemeColorEnforcer addressBorderColorEnforcer;

    /// <summary>
    /// Prefills the fields from p when p is given, then starts the remaining-area lookup. Until
    /// that lookup answers, or if it fails, sqftLeftOnline keeps its initial -1 and Upload skips
    /// the subscription warning.
    /// </summary>
    public UploadProjectUIV2(Project p, Action<Project, SlideContainer> OnProjectUpdated)
    {
        this.oldProject = p;

        if (oldProject != null)
        {
            this.clientName = oldProject.clientName;
            this.sqrftUse = oldProject.sqrftUse;
            this.address = oldProject.address;

            this.projName = oldProject.name;
        }

        this.OnProjectUpdated = OnProjectUpdated;

        // Field initializers such as sqftLeftOnline = -1 run before this constructor body, so a
        // value delivered here is not overwritten by them. Only a successful result is stored.
        this.getOnlineAvailableSQFT((bool success, long sqftLeft) =>
        {
            if (!success)
            {
                return;
            }

            sqftLeftOnline = sqftLeft;
        });
    }

    private GameObject projectNameWarning;
    private GameObject areaWarning;
    private Text areaWarningText;
    private GameObject addressWarning;

    /// <summary>
    /// Looks up the three border enforcers, the area warning text and the three warning objects by
    /// name in the prefab map, and starts with every warning hidden. createUi calls this before
    /// binding the inputs, because their callbacks use these references.
    /// </summary>
    private void setupUIWarinigs(UiInjectionLinkMap uiMap)
    {
        nameBorderColorEnforcer = uiMap.getTargetComp<ThemeColorEnforcer>("nameBorderImage");
        areaBorderColorEnforcer = uiMap.getTargetComp<ThemeColorEnforcer>("areaBorderImage");
        addressBorderColorEnforcer = uiMap.getTargetComp<ThemeColorEnforcer>("addressBorderImage");
        areaWarningText = uiMap.getTargetComp<Text>("areaWarningText");

        projectNameWarning = uiMap.getGameObject("projectNameWarning");
        areaWarning = uiMap.getGameObject("areaWarning");
        addressWarning = uiMap.getGameObject("addressWarning");

        projectNameWarning.aEx_SetActive(false);
        areaWarning.aEx_SetActive(false);
        addressWarning.aEx_SetActive(false);
    }

    /// <summary>
    /// The set...ErrorHidden methods switch each border between these two colours: Primary when the
    /// field is valid and Error while its warning is shown.
    /// </summary>
    private ThemeColorEnforcer.MaterialColorElem defaultBorderColor = ThemeColorEnforcer.MaterialColorElem.Primary;
    private ThemeColorEnforcer.MaterialColorElem redBorderColor = ThemeColorEnforcer.MaterialColorElem.Error;

    private void setProjectNameErrorHidden(bool isHidden)
    {
        projectNameWarning.aEx_SetActive(!isHidden);
        nameBorderColorEnforcer.selectedColor = isHidden ? defaultBorderColor : redBorderColor;
    }

    private const string AREA_ERROR_LESS_THE_ZERO = "Project area must be larger than 0";
    private const string AREA_ERROR_INVALID = "Please enter a valid project area";

    /// <summary>
    /// The text is always assigned, so hiding the warning also resets it to the default "larger
    /// than 0" message.
    /// </summary>
    private void setAreaErrorHidden(bool isHidden, string msg = AREA_ERROR_LESS_THE_ZERO)
    {
        areaWarning.aEx_SetActive(!isHidden);
        areaBorderColorEnforcer.selectedColor = isHidden ? defaultBorderColor : redBorderColor;

        areaWarningText.text = msg;
    }

    private void setAddressErrorHidden(bool isHidden)
    {
        addressWarning.aEx_SetActive(!isHidden);
        addressBorderColorEnforcer.selectedColor = isHidden ? defaultBorderColor : redBorderColor;
    }

    /// <summary>
    /// Instantiates the prefab under target and wires every input and button by its name in the
    /// injection map. The upload and cancel handlers close over ui and the fields of this screen.
    /// </summary>
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        var project = this.oldProject;

        var frame = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab(nameof(UploadProjectUIV2), false), false);
        var uiMap = frame.createUiInjectionLinkMap();

        // Back leaves through cancelAndCloseScreen, not through the saveAndCloseScreen path that
        // Upload uses.
        uiMap.setupButton("button-back", (a) =>
        {
            ui.cancelAndCloseScreen();
        });

        setupUIWarinigs(uiMap);

        // input-projName
        {
            string initialValue = project == null ? null : project.name;

            // The first callback keeps the previous name when it gets an empty string, but still
            // returns the validation result. The second callback stores the text as given, empty
            // included, and refreshes the warning.
            uiMap.setupInputField("input-projName", initialValue, (projName) =>
            {
                if (!projName.isNullOrEmpty())
                {
                    this.projName = projName;
                }

                return validateName();
            },
                (string text) =>
                {
                    this.projName = text;
                    this.validateName();
                });
        }

        // input-client
        {
            // An empty stored client name is passed as null. Client is optional: its callback
            // always reports valid, and an empty entry keeps the previous value.
            var initialClientName = this.clientName.isNullOrEmpty() ? null : this.clientName;

            uiMap.setupInputField("input-client", initialClientName, (client) =>
            {
                if (!client.isNullOrEmpty())
                {
                    this.clientName = client;
                }

                return true;

            }, (UnityAction<string>)null);
        }

        // input_sqft/m dropdown
        {
            // Controller used to read the dropdown's selected index once the dropdown is built.
            var sqMetreToNormal = new RenraVo.SimpleUi.UI.DropdownExt.RemoteContr();

            Action sqftSelected = () =>
            {
                isSqft = true;

                AnalyticsHelper.TrackScreenEvent(this.getScreenName(), "sqftSelected");
            };

            Action meterSelected = () =>
            {
                isSqft = false;

                AnalyticsHelper.TrackScreenEvent(this.getScreenName(), "meterSelected");
            };

            // The option order fixes the index mapping: entry 0 is sq ft and entry 1 is sq m. Each
            // entry is paired with the action that sets isSqft and tracks the choice.
            var list = new List<Pair<Dropdown.OptionData, Action>>();
            list.Add(new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("sq ft"), sqftSelected));
            list.Add(new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("sq m"), meterSelected));

            var ddWrapper = uiMap.getGameObject("ddWrapper");
            var inputSqMetre = ddWrapper.aEx_addChild(f.newDropdown(list, 0, sqMetreToNormal, 1.0f), false);

            // isSqft starts as true when entry 0 is selected. Changing the unit later does not
            // re-run validateArea; the new unit applies at the next area edit or at Upload.
            this.isSqft = sqMetreToNormal.getSelectedEntry() == 0;
        }

        // input-projArea
        {
            // An existing project shows its stored square-foot value. An area of 0 shows an empty
            // field.
            string initialValue = sqrftUse == 0 ? null : sqrftUse.ToString();

            uiMap.setupInputField("input-projArea", initialValue, (newVal) =>
            {
                sqrftUseString = newVal;

                return validateArea();
            },
                text =>
                {
                    sqrftUseString = text;

                    validateArea();
                });

            // Requests a number pad from touch keyboards. validateArea still rejects any text that
            // is not a whole number.
            uiMap.getTargetComp<InputField>("input-projArea").keyboardType = TouchScreenKeyboardType.NumberPad;
        }
        // input-projAddress
        {
            // The address is required. Both callbacks store the text as given, empty included, and
            // refresh the warning.
            var initialClientName = this.address.isNullOrEmpty() ? null : this.address;

            uiMap.setupInputField("input-projAddress", initialClientName, (addr) =>
            {
                address = addr;
                return validateAddress();
            },
                (string text) =>
                {
                    address = text;
                    validateAddress();
                });
        }

        // Shared by the direct Upload path and the dialog path. Nothing is written unless
        // saveAndCloseScreen returns true.
        Action createProjectAction = () =>
        {
            if (ui.saveAndCloseScreen())
            {
                AnalyticsHelper.TrackScreenEvent("UploadProjectUI", "setting up sq ft");

                // A new project is created without a floorplan, filled from the form and
                // serialised with updateJson, then sent with its container. An area of 0 or less
                // is logged but still sent.
                if (oldProject == null)
                {
                    Project holo;
                    SlideContainer s;
                    createNewProjectWithoutFloorplan(out holo, out s);
                    this.updateValues(holo);
                    holo.updateJson();

                    if (holo.sqrftUse <= 0)
                        Log.e("sqft use is still " + holo.sqrftUse + ", will upload it anyway");

                    OnProjectUpdated.InvokeIfNotNull(holo, s);
                }
                else
                {
                    // An existing project gets the form values and is serialised again before the
                    // callback, which receives the container returned by getSlideContainer.
                    this.updateValues(oldProject);
                    oldProject.updateJson();

                    OnProjectUpdated.InvokeIfNotNull(oldProject, oldProject.getSlideContainer());
                }
            }
        };

        // Button 'Upload'
        uiMap.setupButton("button-upload", (a) =>
        {
            // validateFields parses the area again with the current unit, so sqrftUse is in square
            // feet for the comparison below.
            var areFieldsValid = validateFields();
            if (!areFieldsValid)
            {
                return;
            }

            // -1 means the remaining area is unknown, so the check is skipped. Both sides are in
            // square feet: 100 sq m gives 1076, and with 1000 left the warning appears. Only the
            // Continue action goes on with the upload.
            if (sqftLeftOnline != -1 && sqftLeftOnline < sqrftUse)
            {
                string msg = "You don't have enough available " + (isSqft ? "sq. ft" : "sq. m") + " in your subscription to upload this project. Please contact your enterprise admin or ZenteRio support to upgrade.";
                show("Warning!", msg,
                "Continue",
                () =>
                {
                    createProjectAction();
                });
            }
            else
            {
                createProjectAction();
            }
        });

        // Cancelling marks an existing project with an upload error that asks for area and
        // address. The handler returns true whether or not a project exists.
        target.aEx_GetOrAddComponent<OnCancelListener>().onCancel =
            () =>
            {
                if (oldProject != null)
                    oldProject.setStatusToUploadError("Please fill out project area and address before uploading the project!");

                return true;
            }
            ;
    }

    /// <summary>
    /// Returns defaultValue for any text that is not a whole number within long range. For example,
    /// "250" gives 250, while "12.5" or "abc" gives the default.
    /// </summary>
    private long ToLongOrDefault(string value, long defaultValue = 0)
    {
        long parsed;
        return long.TryParse(value, out parsed) ? parsed : defaultValue;
    }

    /// <summary>
    /// -1 marks an unknown remaining area. getOnlineAvailableSQFT reports -1 on every failure, and
    /// the constructor stores only successful results.
    /// </summary>
    private long sqftLeftOnline = -1;
    private bool isSqft = true;

    bool validateName()
    {
        setProjectNameErrorHidden(!projName.isNullOrEmpty());
        return !projName.isNullOrEmpty();
    }

    /// <summary>
    /// Empty text shows the "larger than 0" message. Unparsable or negative text becomes a negative
    /// value and shows the invalid message, and "0" shows "larger than 0". In sq m the product is
    /// truncated, so "1" becomes 10. A parse failure of -1 becomes -10, which is still invalid.
    /// </summary>
    bool validateArea()
    {
        // Clears the warning first, so a valid value leaves it hidden.
        setAreaErrorHidden(true);

        if (sqrftUseString.isNullOrEmpty())
        {
            setAreaErrorHidden(false);
            return false;
        }

        sqrftUse = ToLongOrDefault(sqrftUseString, -1);

        if (!isSqft)
        {
            sqrftUse = (long)(sqrftUse * SQ_METER_TO_SQ_FOOT_FACTOR);
        }


        if (sqrftUse == 0)
        {
            setAreaErrorHidden(false);
            return false;
        }
        else if (sqrftUse < 0)
        {
            setAreaErrorHidden(false, AREA_ERROR_INVALID);
            return false;
        }

        return true;
    }

    bool validateAddress()
    {
        setAddressErrorHidden(!address.isNullOrEmpty());
        return !address.isNullOrEmpty();
    }

    /// <summary>
    /// &amp;&amp; stops at the first failure. When the name is missing, the area and address are
    /// not checked and their warnings are not refreshed.
    /// </summary>
    bool validateFields()
    {
        bool isValid = validateName() && validateArea() && validateAddress();
        return isValid;
    }

    /// <summary>
    /// calls onResult one time
    /// </summary>
    /// <param name="onResult">bool (hasSucceeded), long hasSqftLeft </param>
    void getOnlineAvailableSQFT(Action<bool, long> onResult)
    {
        // Each handled path calls onResult once, either with true and the remaining area or with
        // false and -1. The paths are: no internet, a failed company request, more than one
        // matching company, and the usage response.
        InternetConnectionHelper.hasInternet((hasInternet) =>
        {
            if (!hasInternet)
            {
                Log.e("GetOnlineAvailableSQFT - No internet");
                onResult.InvokeIfNotNull(false, -1);
                return;
            }

            getUserCompanies((suc, companies) =>
            {
                // it is not critical if we do not get the get areas
                if (!suc)
                {
                    onResult.InvokeIfNotNull(false, -1);
                    return;
                }

                // Keeps only the companies where the user holds one of these four roles.
                var filteredCompanies = companies.Filter((c) => c.role == "COMPANY_EXECUTIVE" || c.role == "COMPANY_MANAGER" || c.role == "COMPANY_VIEWER" || c.role == "PROJECT_MANAGER");

                // With no matching company, the logged-in user's own remaining area is reported,
                // provided someone is logged in.
                if (filteredCompanies.isNullOrEmpty())
                {
                    HoloUser user = UserManager.Instance.loggedInUser;
                    if (user != null) {
                        onResult.InvokeIfNotNull(true, user.sqrftLeft);
                        return;
                    }
                }

                // More than one matching company is reported as a failure instead of one being
                // picked.
                if (filteredCompanies.Count() > 1)
                {
                    onResult.InvokeIfNotNull(false, -1);
                    Log.e("User has more then one company");
                    return;
                }

                // With a single matching company, its usage response supplies the remaining area
                // through sqftLeft().
                getGetCompanyAreaUsage(filteredCompanies.First().id,
                    (success, data) =>
                    {
                        if (!success)
                        {
                            onResult.InvokeIfNotNull(false, -1);
                            return;
                        }

                        onResult.InvokeIfNotNull(true, data.sqftLeft());
                    });
            });
        }, 1.5f);
    }

    /// <summary>
    /// Copies the form values onto holo, with the area in square feet. Both save paths call this
    /// just before updateJson.
    /// </summary>
    private void updateValues(Project holo)
    {
        holo.name = this.projName;
        holo.clientName = this.clientName;
        holo.address = this.address;
        holo.sqrftUse = this.sqrftUse;
    }
}
