/*
 * Singleton MonoBehaviour holding multi-select flags; list rows read _isMultiSelectActive to
 * choose their left icon.
 */
using UnityEngine;

namespace GalroLia.UI
{
	public class MultiSelectHelper : MonoBehaviour
	{
		public bool _isMultiSelectActive = false;
		public bool _onlineMultiSelectActivated = false;
		public static MultiSelectHelper instance(bool createIfNull)
		{
			return Singleton.instance<MultiSelectHelper> (createIfNull);
		}
	}
}
