/*
 * Five task states with implicit values 0 to 4 in declaration order.
 */
namespace RenraVo.SimpleUi.Util
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error
    }
}
