/*
 * Action popup for a 2D image offering rename, open and delete. Callbacks are set through the
 * chained setters before the popup is shown, because setupUiLinks decides from them which buttons
 * appear.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalroLia.UI
{
	public class Popup2DImageActions : MenuOverlayV2
	{
		System.Action<string> onInputAction;
		System.Action onOpenPhotoAction;
		System.Action onDeletePhotoAction;

		Button imputField;
		Button renameBtn, openBtn, deleteBtn;
		string title;

		public Popup2DImageActions(string title): base("Popup2DImageActions")
		{
			this.title = title;
		}

		public static Popup2DImageActions create(string title)
		{
			return new Popup2DImageActions(title);
		}

		public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			// Both handlers of the input field forward the current text to the rename callback.
			var inputFieldGO = map.setupInputField("Image-InputField", title, delegate(string str)
			{
				onInputAction?.InvokeIfNotNull(str);
				return true;
			}, delegate (string str)
			{
				onInputAction?.InvokeIfNotNull(str);
			});

			// Focuses the input field for editing; the button itself is hidden below.
			renameBtn = map.setupButton("RenameButton", delegate (GameObject a) {
				inputFieldGO.Select();
				inputFieldGO.ActivateInputField();
			});

			openBtn = map.setupButton("OpenButton", delegate (GameObject a)
			{
				// The popup closes before the callback runs, so the callback runs with this popup
				// already closed.
				ui.saveAndCloseScreen();
				onOpenPhotoAction?.InvokeIfNotNull();
			});

			deleteBtn = map.setupButton("DeleteButton", delegate (GameObject a)
			{
				ui.saveAndCloseScreen();
				onDeletePhotoAction?.InvokeIfNotNull();
			});

			renameBtn.gameObject.SetActive(false);
			// Open and delete are visible only when their callback was set before setup.
			openBtn.gameObject.SetActive(onOpenPhotoAction != null);
			deleteBtn.gameObject.SetActive(onDeletePhotoAction != null);
		}

		#region callback setters 
		/// <summary>
		/// Each setter returns this so calls can chain after create.
		/// </summary>
		public Popup2DImageActions onRenameImage(System.Action<string> action)
        {
			onInputAction = action;
			return this;
		}

		public Popup2DImageActions onOpenAction(System.Action action)
		{
			onOpenPhotoAction = action;
			return this;
		}

		public Popup2DImageActions onDeleteAction(System.Action action)
		{
			onDeletePhotoAction = action;
			return this;
		}
		#endregion
	}
}
