namespace Boxit2.Requests
{
    public enum DownloadTypeEnum
    {
        Path, Id, Rev
    }
}
