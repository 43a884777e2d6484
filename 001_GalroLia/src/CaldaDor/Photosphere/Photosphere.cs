namespace CaldaDor.Photosphere
{
    /// <summary>
    /// The photosphere builder under this namespace's name (inside CaldaDor.Photosphere the name would mean the namespace)
    /// </summary>
    public class Photosphere : UcHoloplayer.Photosphere.Photosphere
    {
    }
}
