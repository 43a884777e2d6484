/*
 * Declares an empty internal class in a nested widget namespace, with no members.
 */
namespace RenraVo.SimpleUi.android.UcSimpleUi.SimpleUi.android.widget
{
	internal class Toast
	{
	}
}
