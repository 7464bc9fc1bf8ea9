using System.Net;

namespace Utilities
{
    /// <summary>
    /// The stored "Protocol" setting; SwivelSettings.TlsProtocol casts it back to SecurityProtocolType.
    /// </summary>
    public enum Protocol
    {
        HTTPS = (int)SecurityProtocolType.Tls12
    }
}
