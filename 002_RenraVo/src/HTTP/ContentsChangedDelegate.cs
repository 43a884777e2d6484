/*
 * Parameterless void callback type, so listeners learn only that it fired.
 */
namespace HTTP
{
    public delegate void ContentsChangedDelegate();
}
