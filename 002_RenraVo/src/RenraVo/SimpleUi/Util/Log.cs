/*
 * Older name of the global Log; code inside RenraVo.SimpleUi.Util binds here.
 */
namespace RenraVo.SimpleUi.Util {
    public class Log : global::Log { }
}
