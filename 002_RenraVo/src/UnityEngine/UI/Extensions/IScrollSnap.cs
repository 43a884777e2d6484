/*
 * Page-based snap contract for changing or querying the current page, toggling lerp, and starting
 * a screen change.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    interface IScrollSnap
    {
        void ChangePage(int page);
        void SetLerp(bool value);

        int CurrentPage();

        void StartScreenChange();
    }
}
