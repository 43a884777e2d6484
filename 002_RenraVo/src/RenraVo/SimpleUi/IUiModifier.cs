/*
 * Old name for screens built from a lambda (see UiModifier).
 */
namespace RenraVo.SimpleUi {
    public interface IUiModifier { }
}
