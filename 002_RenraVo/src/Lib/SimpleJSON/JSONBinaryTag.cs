/*
 * First byte of each node in the binary form written by Serialize.
 */
namespace Lib.SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3
    }
}
