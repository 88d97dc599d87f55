namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// The random source a
    /// resource view keeps (DeviceResourceView.m_random).
    /// </summary>
    public class UtRandom : System.Random
    {
    }
}
