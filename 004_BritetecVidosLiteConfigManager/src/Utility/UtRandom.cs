namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Written for this build (the first commit uses it and lacks it): the random source a
    /// resource view keeps (DeviceResourceView.m_random).
    /// </summary>
    public class UtRandom : System.Random
    {
    }
}
