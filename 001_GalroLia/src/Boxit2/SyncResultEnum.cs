namespace Boxit2
{
    public enum SyncResultEnum
    {
        None, BackedUp, Restored
    }
}
