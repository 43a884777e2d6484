/*
 * Static-import target of the networking helpers; the events themselves go through EventBus.
 */
namespace RenraVo.SimpleUi.Util {
    public static class MuBus {
    }
}
