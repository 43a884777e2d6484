/*
 * Holds shared icon sprites and the HDR toggle icon logic. The two HDR sprites load in the static
 * initializer. The three other sprites load on first access of their property and are cached in
 * backing fields. setupHDRIcon wires a click handler that flips the HDR setting; when the setting
 * call succeeds, replaceSpriteOnHDRIcon shows the sprite for the new value, and otherwise a toast
 * explains why.
 */
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI;

namespace GalroLia
{
	public static class IconHelper
	{

		private static Sprite hdrOnImg = IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_on");
		private static Sprite hdrOffImg = IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_off");

		private static Sprite _thetaIcon;
		public static Sprite thetaIconIcon
		{
			get
			{
				// If loadAsset returns null, nothing is cached, so each later access tries the
				// load again.
				if (_thetaIcon == null)
				{
					_thetaIcon = IO.loadAsset<Sprite> ("GalroLia/Icons/ic_connect_theta_computer");
				}
				return _thetaIcon;
			}
		}

		private static Sprite _completedTour;
		public static Sprite completedTour
		{
			get
			{
				if (_completedTour == null)
				{
					_completedTour = IO.loadAsset<Sprite> ("GalroLia/Icons/ic_completed_tour");
				}
				return _completedTour;
			}
		}

		private static Sprite _unfinishedTour;
		public static Sprite unfinishedTour
		{
			get
			{
				if (_unfinishedTour == null)
				{
					_unfinishedTour = IO.loadAsset<Sprite> ("GalroLia/Icons/ic_unfinished_tour");
				}
				return _unfinishedTour;
			}
		}
			

		/// <summary>
		/// Calling setupHDRIcon again overwrites this field with the new handler.
		/// </summary>
		private static UnityAction<GameObject> onHDRIconClicked;
		public static void setupHDRIcon (SimpleUiFactory f, GameObject hdrIcon)
		{
			onHDRIconClicked = (a) => 
			{
				// The inverse of the current value is requested, and the boolean result decides
				// between swapping the sprite and showing the toast, so the icon only changes when
				// the stored setting changed.
				if(JobWalkSettings.setHDREnabled(!JobWalkSettings.getHDREnabled()))
				{
					replaceSpriteOnHDRIcon(hdrIcon);
				}
				else
				{
					Toast.show("Can't switch HDR option, waiting for 360 camera to be connected");
				}
			};
			f.setOnClick(hdrIcon, onHDRIconClicked);
		}

		public static void replaceSpriteOnHDRIcon(GameObject hdrIcon)
		{
			// hdrIcon must carry an Image component, because its sprite is assigned directly.
			var image = hdrIcon.GetComponent<Image>();
			image.sprite =  JobWalkSettings.getHDREnabled() ? hdrOnImg : hdrOffImg;
		}

		public static GameObject getHDRImgOffGO(SimpleUiFactory f)
		{
			var go = f.newImage(hdrOffImg, 0.2f);
			return go;
		}

		public static GameObject getHDRImgOnGO(SimpleUiFactory f)
		{
			var go = f.newImage(hdrOnImg, 0.2f);
			return go;
		}
		public static GameObject getJobwalkYellowLogo(SimpleUiFactory f)
		{
			// The white logo takes the accent color because Image.color tints the sprite's pixels.
			var go = f.newImage("GalroLia/Icons/white/ic_jobwalk_logo", 1f, null, 200f);
			var image = go.aEx_GetOrAddComponent<Image> ();
			image.color = f.usedColors.colorAccent;
			return go;
		}
	}
}
