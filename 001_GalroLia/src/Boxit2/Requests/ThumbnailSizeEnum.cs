namespace Boxit2.Requests
{
    public enum ThumbnailSizeEnum
    {
        w32h32, w64h64, w128h128, w640h480, w1024h768
    }
}
