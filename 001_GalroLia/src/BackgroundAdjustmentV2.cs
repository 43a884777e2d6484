using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UcCamera;
using RenraVo.SimpleUi.Util;
using System;

public class BackgroundAdjustmentV2 : MonoBehaviour 
{
	private enum Options { xPos, yPos, zPos, FOV };
	public KeyCode nextOptionKey = KeyCode.Tab;
	public KeyCode moveUpKey = KeyCode.Alpha1;
	public KeyCode moveDownKey = KeyCode.Alpha2;

	private static float startSensity = 0.25f;
	private static float maxSensity = 30f;

	private float currentSensitivity = startSensity;
	public float minFov = 5f;
	public float maxFov = 120f;
	private int currDir;

	private bool showMessage;
	private GUIStyle style = new GUIStyle();
	private string message = string.Empty;
	private float displayTime = 1f;

	private int currentOption = 3;
	private Array options = Enum.GetValues(typeof(Options));

	private Camera parentCam;

	public static BackgroundAdjustmentV2 instance(bool createIfNull)
	{
		if (!createIfNull)
			return UserHead.arBackground.GetComponent<BackgroundAdjustmentV2>();

		return UserHead.arBackground.aEx_GetOrAddComponent<BackgroundAdjustmentV2>();
	}

	public static void enableCameraAdjustmentIfNeeded(bool forceCamAdjustment)
	{
		if (forceCamAdjustment || VRHelper.isOdgR7() || VRHelper.isGearVr())
		{
			instance(true);
		}
	}

	void OnEnable()
	{
		parentCam = gameObject.aEx_GetParent().GetComponent<Camera>();

		style.fontSize = Screen.width / 12;
		style.normal.textColor = Color.yellow;
	}

	void Update () 
	{
		if (Input.GetKeyDown(nextOptionKey))
		{
			ARBackground.instance(false).aEx_setEnabled(true);
			currentOption++;
			currentOption = currentOption % options.Length;
			move(0);
			currDir = 0;
		}
		else if (Input.GetKeyDown(moveUpKey))
		{
			if (currDir == 1)
				currentSensitivity *= 1.5f;
			else
				currentSensitivity = startSensity;

			if (currentSensitivity > maxSensity)
				currentSensitivity = maxSensity;
			
			move(currentSensitivity);
			currDir = 1;
		}
		else if (Input.GetKeyDown(moveDownKey))
		{
			if (currDir == -1)
				currentSensitivity *= 1.5f;
			else
				currentSensitivity = -startSensity;

			if (currentSensitivity < -maxSensity)
				currentSensitivity = -maxSensity;
			
			move(currentSensitivity);
			currDir = -1;
		}
	}

	void showText(string msg)
	{
		StartCoroutine(displayMessage(msg));
	}

	void move(float f)
	{
		switch (currentOption)
		{
		case 0:
			parentCam.transform.localPosition += new Vector3(f, 0, 0);
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UcCamera.UserHead.distOfCamToBg);
			showText(options.GetValue(currentOption).ToString() + "=" + parentCam.transform.localPosition.ToString());
			break;
		case 1:
			parentCam.transform.localPosition += new Vector3(0, f, 0);
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UcCamera.UserHead.distOfCamToBg);
			showText(options.GetValue(currentOption).ToString() + "=" + parentCam.transform.localPosition.ToString());
			break;
		case 2:
			parentCam.transform.localPosition += new Vector3(0, 0, f);
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UcCamera.UserHead.distOfCamToBg);
			showText(options.GetValue(currentOption).ToString() + "=" + parentCam.transform.localPosition.ToString());
			break;
		case 3:
			parentCam.fieldOfView = Mathf.Clamp(parentCam.fieldOfView + f, minFov, maxFov);
			showText(options.GetValue(currentOption).ToString() + "=" + parentCam.fieldOfView.ToString());
			break;
		}
	}

	IEnumerator displayMessage(string msg)
	{
		message = msg;
		showMessage = true;
		yield return new WaitForSeconds(displayTime);
		showMessage = false;
	}

	void OnGUI()
	{
		if (showMessage)
			GUI.Label(new Rect(10, 10, Screen.width - 10, Screen.height - 10), message, style);
	}
}
