

/*
 * Builds the form that collects a project's name, floor area and address before upload, writing
 * each accepted value straight into the Project passed in. The area field and the unit dropdown
 * share enteredArea and the dropdown controller: the field stores the raw number, and the selected
 * unit decides whether it is converted from square metres before landing in sqrftUse. The area and
 * address validators both show or hide one warning text. Upload refreshes the project JSON and
 * fires the update callback, while Cancel and the back action both mark the project with an upload
 * error.
 */
using RenraVo.SimpleUi.UI;


using RenraVo.SimpleUi;

using RenraVo.SimpleUi.Util;

using UcGoogleAnalytics;

using UcHoloplayer.DataModel;

using UcHoloplayer.UI;

using GalroLia;



using UnityEngine;

using UnityEngine.UI;

using GalroLia.UI;



using System;

using System.Collections.Generic;



using RSG;

using RenraVo.SimpleUi.UI.DropdownExt;

using Newtonsoft.Json;



namespace GalroLia
{
	[ObsoleteAttribute("Use UploadProjectUIV2 instead", true)]
	public class UploadProjectUI : UiScreen
	{
		/// <summary>
		/// Square feet per square metre; e.g. 100 sq m becomes (long)(100 × 10.76391) = 1076 sq ft
		/// after truncation.
		/// </summary>
		private const float SQ_METER_TO_SQ_FOOT_FACTOR = 10.76391f;

		public UploadProjectUI(Project p, Action OnProjectUpdated)
		{
			this.holo = p;
			this.OnProjectUpdated = OnProjectUpdated;
		}
		
		/// <summary>
		/// The project being edited; every validator changes it in place.
		/// </summary>
		Project holo;
		Action OnProjectUpdated;
		
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			GameObject root = f.newDefaultVerticalContainer(target);
			root.aEx_addChild(f.newActionbar(ui, "Upload Project"));

            GameObject warningText = root.aEx_addChild(f.newWarningText("A project area must be larger than 0 and the address can't be empty. \n" +
                "Please provide a valid area size and a valid address", -1, TextAnchor.MiddleCenter));
            warningText.aEx_SetActive(false);

            GameObject panel = root.aEx_addChild(f.newVerticalPanel(24, 48));
            if (UserManager.Instance.loggedInUser != null)
            {

                panel.aEx_addChild(f.newText("You have " + UserManager.Instance.loggedInUser.sqrftLeft + " sqft left in your account.\n" +
                    "Please contact support@vendor.example if you want to add more sqft."));
            }

            panel.aEx_addChild(f.newInputFieldV2("Project Name*", 1, holo.name, (string projName) =>

			{
	
				// An empty name is not applied but is still accepted, so the previous name stays.
				if(projName.isNullOrEmpty() == false)
				{
					holo.name = projName;
				}
 
				return true;
			}, null, InputField.ContentType.Autocorrected));

			RemoteContr dropdownContr = new RemoteContr();
			GameObject sqftSelectorPanel = panel.aEx_addChild(f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter));
			sqftSelectorPanel.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.LowerCenter;
			// A zero area is shown as an empty field rather than "0".
			string sqftstr = holo.sqrftUse == 0 ? null : holo.sqrftUse.ToString();
			// Holds the last parsed number in the unit the user typed, not necessarily square
			// feet, so the dropdown actions can convert it again when the unit changes.
			long enteredArea = holo.sqrftUse;
			

            // Validator for the area field; returning false rejects the entry.
            Func<string, bool> newInputfield = (string newValueFromUi) =>
            {
                if (newValueFromUi.isNullOrEmpty())
                {
                    warningText.aEx_SetActive(true);
                    return false;
                }
                try
                {
                    // long.Parse throws on non-numeric or out-of-range text, which the catch below
                    // logs and rejects without touching sqrftUse.
                    long temp = long.Parse(newValueFromUi);
                    enteredArea = temp;

                    // Dropdown index 0 is "sq ft"; any other selection means the input is in
                    // square metres.
                    bool dropdownOptionStateSq = (dropdownContr.getSelectedEntry() == 0);
                    if (!dropdownOptionStateSq)
                    {
                        temp = (long)(temp * SQ_METER_TO_SQ_FOOT_FACTOR);
                    }
                    // The "0" test checks the raw text, while the negative test checks the
                    // converted value.
                    if (newValueFromUi.Equals("0") || newValueFromUi.isNullOrEmpty() || temp < 0)
                    {
                        warningText.aEx_SetActive(true);
                        return false;
                    }
                    else
                    {
                        {
                            warningText.aEx_SetActive(false);
                            holo.sqrftUse = temp;

                            return true;
                        }
                    }

                }
                catch
                {
                    Debug.LogError("failed parsing sqft to int: " + newValueFromUi);
                    return false;
                }
            };

			GameObject sqft_input = sqftSelectorPanel.aEx_addChild(f.newInputFieldV2("Project Area*", 1, sqftstr,
				newInputfield
				, null, InputField.ContentType.IntegerNumber ));		
			
			SimpleUiFactory.applyLayoutElem(sqft_input, 3, 0, 0);
			
			// Choosing a unit re-applies the last entered number in that unit, e.g. 50 entered
			// then "sq m" chosen stores 538; nothing changes while no positive area has been
			// entered.
			Action dropdownOption_SQFT = () =>
			{
				AnalyticsHelper.TrackScreenEvent(this.getScreenName(), "sqftSelected");
				if (enteredArea > 0) holo.sqrftUse = enteredArea;
			};
			
			Action dropdownOption_SQM = () =>
			{
				AnalyticsHelper.TrackScreenEvent(this.getScreenName(), "meterSelected");
				if (enteredArea > 0) holo.sqrftUse = (long)(enteredArea * SQ_METER_TO_SQ_FOOT_FACTOR);
			};
			
			// The first entry (index 0) must stay sq ft to match the check in the area validator
			// and the default selection 0 passed to newDropdown.
			var dropDownOptions = new List<Pair<Dropdown.OptionData, Action>>();
			dropDownOptions.Add(new Pair<Dropdown.OptionData, Action>(
				new Dropdown.OptionData("sq ft"), dropdownOption_SQFT));
			
			dropDownOptions.Add(new Pair<Dropdown.OptionData, Action>(
				new Dropdown.OptionData("sq m"), dropdownOption_SQM));
			
			GameObject DontTrackThis = sqftSelectorPanel.aEx_addChild(f.newVerticalPanel(-1, 4));
			SimpleUiFactory.applyLayoutElem(DontTrackThis, 1, 0, 0);
			f.setBackgroundToNonFilledDefaultButtonBg(DontTrackThis, f.usedColors.colorContrastToBackground);
			
			DontTrackThis.aEx_addChild(f.newDropdown(dropDownOptions, 0, dropdownContr));



			string addrstr = holo.address.isNullOrEmpty() ? null : holo.address;
			panel.aEx_addChild(f.newInputFieldV2("Project Address*", 1, addrstr, (string addr) =>
			           {
				// The address is only stored when non-empty; clearing the field keeps the old
				// address and shows the warning.
				if (addr.isNullOrEmpty() == false)
				{
					holo.address = addr;
					                  warningText.aEx_SetActive(false);
					                  return  true;
				}
				else
				{
					                  warningText.aEx_SetActive(true);
					                  return false;
				}
			}, null, InputField.ContentType.Autocorrected));

			GameObject finishUploadButton = f.newHorizontalPanel(24,16, TextAnchor.MiddleCenter);
			finishUploadButton.aEx_addChild(f.newPlaceholder(1));
			// Upload does not check the fields again; a non-positive area is only logged before
			// the callback runs.
			finishUploadButton.aEx_addChild(f.newCancelOkButtonsV2(ui, "UPLOAD", () => {
			AnalyticsHelper.TrackScreenEvent("UploadProjectUI", "setting up sq ft", "");
			
			holo.updateJson();

			if(holo.sqrftUse <= 0)Log.e("sqft use is still "+holo.sqrftUse+", will upload it anyway");
			OnProjectUpdated.InvokeIfNotNull();
			}, "Cancel", () => 
			{
			// Cancel does not undo edits already written into the project; it only sets the upload
			// error status.
			ProjectStatusExtensions.setStatusToUploadError(holo, "Please fill out project area and address before uploading the project!");
			}));
			panel.aEx_addChild(finishUploadButton);

			// Leaving the screen through the cancel listener marks the project the same way as the
			// Cancel button.
			target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () =>
			{
				ProjectStatusExtensions.setStatusToUploadError(holo, "Please fill out project area and address before uploading the project!");
				return true;
			};
		}
	}

}
