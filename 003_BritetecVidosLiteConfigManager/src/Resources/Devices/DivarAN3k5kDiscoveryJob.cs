namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class DivarAN3k5kDiscoveryJob : UdpDeviceDiscoveryJob
{
    private byte[] request = new byte[105]
    {
        32, 0, 0, 0, 68, 72, 73, 80, 0, 0,
        0, 0, 0, 0, 0, 0, 73, 0, 0, 0,
        0, 0, 0, 0, 73, 0, 0, 0, 0, 0,
        0, 0, 123, 32, 34, 109, 101, 116, 104, 111,
        100, 34, 32, 58, 32, 34, 68, 72, 68, 105,
        115, 99, 111, 118, 101, 114, 46, 115, 101, 97,
        114, 99, 104, 34, 44, 32, 34, 112, 97, 114,
        97, 109, 115, 34, 32, 58, 32, 123, 32, 34,
        109, 97, 99, 34, 32, 58, 32, 34, 34, 44,
        32, 34, 117, 110, 105, 34, 32, 58, 32, 49,
        32, 125, 32, 125, 10
    };

    public DivarAN3k5kDiscoveryJob(string ipAddressSrc, int srcPort)
        : base(ipAddressSrc, (ushort)srcPort, "239.255.255.251", 37810, true)
    {
        // m_requestBytes gets its own array, so changes to it leave the request field untouched.
        m_requestBytes = new byte[request.Length];
        request.CopyTo(m_requestBytes, 0);
    }
}
