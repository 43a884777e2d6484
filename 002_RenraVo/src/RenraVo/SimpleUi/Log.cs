/*
 * Older name of the global Log (with its LogLevel enum); code inside RenraVo.SimpleUi.* binds here.
 */
namespace RenraVo.SimpleUi {
    public class Log : global::Log { }
}
