/*
 * Mirrors Android media store names so Unity code can use them.
 */
namespace RenraVo.SimpleUi.android
{
	public class MediaStore
	{
		public const string ACTION_IMAGE_CAPTURE = "android.media.action.IMAGE_CAPTURE";
		public class Images
		{
			public class Media
			{
				/// <summary>
				/// Each read creates a new Java class wrapper and fetches the static URI field
				/// again through the Unity Java bridge.
				/// </summary>
				public static UnityEngine.AndroidJavaObject EXTERNAL_CONTENT_URI
				{
					get => new UnityEngine.AndroidJavaClass("android.provider.MediaStore$Images$Media").GetStatic<UnityEngine.AndroidJavaObject>("EXTERNAL_CONTENT_URI");
				}
			}
		}
	}
}
