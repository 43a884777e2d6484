/*
 * Names the three IFD tag groups, with fixed integer values 0, 1 and 2.
 */
namespace ExifLib
{
    #region Typedefs for public interace

    public enum IFD
    {
        IFD0 = 0,
        EXIF = 1,
        GPS = 2
    }

    #endregion
}
