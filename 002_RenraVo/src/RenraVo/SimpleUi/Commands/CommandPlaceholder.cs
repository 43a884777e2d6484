/*
 * A clickable marker component whose click handler calls an empty onClick, so clicks have no
 * effect, and its inspector text says to remove it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Commands
{
    public class CommandPlaceholder : MonoBehaviour, IPointerClickHandler
    {
        public string onClickInfo = "No command set! Delete this placeholder script from the object";
        public string targetName = string.Empty;

        public void onClick() {}

        public void OnPointerClick(PointerEventData eventData){
            onClick();
        }

        public void Start()
        {
        }
    }
}
