/*
 * Wraps a Label as a CRUD list item. The label's name is its title, and it has no icon or subtext.
 */
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;
using UnityEngine.UI;
namespace UcHoloplayer.Controller {
    public class TagItem : CrudListItem {
        public Label tag;

        public TagItem(Label tag) {
            this.tag = tag;
        }

        public string getIconPath() {
            return null;
        }

        public string getSubtext() {
            return null;
        }

        public string getTitle() {
            return tag.name;
        }
    }
}
