namespace Boxit2.Requests
{
    public enum UploadModeEnum
    {
        add, overwrite, update
    }
}
