/*
 * Former home of the GameObject extensions, kept for `using static RenraVo.SimpleUi.Util.GameObjectExtensions`;
 * the methods are in the global GameObjectExtensions / CoreUnityExtensions.
 */
namespace RenraVo.SimpleUi.Util {
    public static class GameObjectExtensions { }
}
