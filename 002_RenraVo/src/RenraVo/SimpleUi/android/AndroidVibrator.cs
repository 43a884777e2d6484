/*
 * Declares an empty class in the Android helper namespace; it has no members.
 */
namespace RenraVo.SimpleUi.android
{
	public class AndroidVibrator
	{
	}

}
