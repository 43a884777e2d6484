/*
 * Builds or reuses a GameObject that displays one model of type M.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi
{
    public interface ListUiItem<M>
    {
        GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, M model);
    }
}
