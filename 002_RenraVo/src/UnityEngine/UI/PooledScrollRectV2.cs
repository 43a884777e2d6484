/*
 * The ScrollRect of list UIs whose item GameObjects are pooled: ListUiFactoryV2 fills its content and
 * reuses the item objects on every refresh of the list instead of creating new ones. It has no scrollbar.
 */
namespace UnityEngine.UI {
    public class PooledScrollRectV2 : ScrollRect {
    }
}
