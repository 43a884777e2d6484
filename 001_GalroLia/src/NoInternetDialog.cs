/*
 * Builds a dialog from the NoInternetDialogBox prefab that shows the given error text, offers a
 * Wi-Fi settings button and closes the screen on confirm.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

public class NoInternetDialog : UiScreen
{
	private string errText;

	public NoInternetDialog(string errorText)
	{
		errText = errorText;
	}

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
	{
		var errGO = target.aEx_addChild(IO.loadPrefab("NoInternetDialogBox"));

		var o = errGO.createUiInjectionLinkMap();

		o.setupText("DialogText", errText);
		var settingsButton = o.setupButton("OpenWifiSettings", go => ShareHelper.openWifiSettings());
		// The settings button is still wired up, but stays hidden where opening Wi-Fi settings is
		// unsupported.
		settingsButton.gameObject.aEx_SetActive(ShareHelper.isOpenWifiSettingsSupported());

		o.setupButton("ConfirmButton", delegate
		{
			ui.cancelAndCloseScreen();
		});
	}
}
