/*
 * Turns an OperationResult into a KaitaiStream for binary parsing and counts an HTTP status from
 * 200 to 299 as success.
 */
using Mivotra.Config.Openface.Generated.Models;
using Kaitai;

namespace Ixdalin.Trs.WebApp.Host.Extensions
{
    public static class OperationResultExtensions
    {
        public static KaitaiStream ToKaitaiStream(this OperationResult result)
        {
            // Null and failed results give an empty stream instead of null, so parsers see zero
            // bytes rather than a null reference.
            if (result == null) return new KaitaiStream(new byte[0]);
            if (!result.IsSuccess()) return new KaitaiStream(new byte[0]);

            // The content type must be octet-stream, matched case-insensitively, and the body must
            // be a byte array; any other result also gives an empty stream.
            if (result.ContentType != null && result.ContentType.Equals("application/octet-stream", System.StringComparison.OrdinalIgnoreCase))
            {
                if (result.Body is byte[] bytes)
                {
                    return new KaitaiStream(bytes);
                }
            }
            return new KaitaiStream(new byte[0]);
        }

        /// <summary>
        /// For example, 204 counts as success while 199 and 300 do not; a null result is a failure.
        /// </summary>
        public static bool IsSuccess(this OperationResult result)
        {
            if (result == null) return false;
            // Check HTTP Status
            if ((result.Status >= 200) && (result.Status < 300))
                return true;
            return false;
        }
    }
}
