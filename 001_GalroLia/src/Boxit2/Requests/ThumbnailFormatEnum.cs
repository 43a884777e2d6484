namespace Boxit2.Requests
{
    public enum ThumbnailFormatEnum
    {
        jpeg, png
    }
}
