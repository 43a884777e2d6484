/*
 * Older home of SystemHelper.isExecutingScriptInEditMode.
 */
namespace RenraVo.SimpleUi {
    public static class CoreSystemHelper {
        public static bool isExecutingScriptInEditMode(bool quiet = false) {
            return Util.SystemHelper.isExecutingScriptInEditMode(quiet);
        }
    }
}
