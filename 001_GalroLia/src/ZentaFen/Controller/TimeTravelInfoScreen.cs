/*
 * Shows a three-step TimeTravel tutorial as a chain of transparent overlays built with the UI
 * factory. Each step's button opens the next step through a callback passed in by show, so a step
 * appears only after the previous one is confirmed. The last step takes no callback; its OK button
 * clears the UI history instead. newCaptionGO turns a text into a factory text element and is also
 * used by TimeTravelInfoScreenHelpIcon.
 */
using System;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Enums;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZentaFen.Controller
{
	public class TimeTravelInfoScreen
	{
		#region strings TimeTravel help texts

		/// <summary>
		/// Caption texts, numbered by the tutorial step whose overlay shows them.
		/// </summary>
		private const string textTimeTravel1 = "TimeTravel enables you to take multiple images of your locations at different times.";
		private const string textTimeTravel1_2 = "The blue circles marks your existing images";

		private const string textTimeTravel2 = "To create a TimeTravel:";
		private const string textTimeTravel2_1 = "1. Go to a marked location & set up your 360° camera";
		private const string textTimeTravel2_2 = "2. Click the corresponding blue circle. The new image will be taken automatically";

		private const string textTimeTravel3_1 = "3. Repeat the process for all locations you want to capture";
		private const string textTimeTravel3_2 = "Captured locations will be marked with a check. You can click on them to open the image and retake it.";

		public const string firstTextCap = "TimeTravel enables you to take multiple images of your locations at different times";

		#endregion

		[Obsolete("we don't show how to do TimeTravel UI anymore")]
		internal static void show()
		{
			// Nested callbacks: step 2 opens only from step 1's CONTINUE, and step 3 only from
			// step 2's.
			showScreen1(delegate
			{
				showScreen2(delegate { showScreen3(); });
			});
		}

		private static void showScreen1(Action onClosed)
		{
			TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
			{
				// text
				target.aEx_addChild(newCaptionGO(f, textTimeTravel1));

				// icon
				target.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_hotspot"));

				// text
				target.aEx_addChild(newCaptionGO(f, textTimeTravel1_2));

				// ok button
				target.aEx_addChild(f.newPlaceholder(0.5f));
				// A half-size placeholder added just before separates this button from the
				// captions above.
				target.aEx_addChild(f.newButton("CONTINUE", 1f, delegate { onClosed(); }));
			}, false,
			true);
		}

		private static void showScreen2(Action onClosed)
		{
			TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
			{
				// text
				target.aEx_addChild(newCaptionGO(f, textTimeTravel2));
				target.aEx_addChild(newCaptionGO(f, textTimeTravel2_1));
				target.aEx_addChild(newCaptionGO(f, textTimeTravel2_2));

				// ok button
				target.aEx_addChild(f.newButton("CONTINUE", 1f, delegate { onClosed(); }));
			}, false, true);
		}

		private static void showScreen3()
		{
			// Final step: its OK button ends the tutorial by clearing the UI history rather than
			// opening another overlay.
			TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
			{
				// text
				target.aEx_addChild(newCaptionGO(f, textTimeTravel3_1));

				// icon
				target.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_waypoint_checked"));

				// text
				target.aEx_addChild(newCaptionGO(f, textTimeTravel3_2));

				// ok button
				target.aEx_addChild(f.newButton("OK", 1f, delegate { ui.clearHistory(); }));
			},false, 
			true);
		}

		/// <summary>
		/// Shared caption builder, so every help caption here and in TimeTravelInfoScreenHelpIcon
		/// is created the same way.
		/// </summary>
		internal static GameObject newCaptionGO(SimpleUiFactory f, string capText)
		{
			return f.newText(capText);
		}
	}
}
