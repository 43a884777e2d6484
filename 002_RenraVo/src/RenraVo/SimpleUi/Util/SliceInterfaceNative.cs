/*
 * Slices a JPEG file into prefixed files inside a folder and returns an int array; quality
 * defaults to 90 when omitted.
 */
namespace RenraVo.SimpleUi.Util
{
    //-----------------------------
    // this is the interface between the C# and the native DLL
    public interface SliceInterfaceNative
    {
        int[] sliceJpg(FileX imageFile, FileX folderPath, string prefixSlice, int quality = 90);
    }
}
