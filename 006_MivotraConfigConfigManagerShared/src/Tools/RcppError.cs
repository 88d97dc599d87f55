/*
 * Turns a numeric error id, with an optional opcode, into a readable message. Fixed ids map
 * directly. The low range gives protocol errors prefixed RcpPlus, the 0x1xx range gives SDK errors
 * prefixed RcppSDK, and the 0x2xx range gives unprefixed messages. Ids 0xF000 to 0xF008 have no
 * fixed meaning; their text depends on the command group in the upper 16 bits of the opcode.
 * Anything that matches nothing returns a generic message with the id in hex.
 */
namespace Mivotra.Config.ConfigManager.Shared.Tools
{
    public static class RcppError
    {
        /// <summary>
        /// opCode defaults to 0, whose upper half matches no command group, so a caller that omits
        /// it always gets the generic text for the 0xF000 range.
        /// </summary>
        public static string GetErrorString(int id, uint opCode = 0)
        {
            switch (id)
            {
                // Protocol ids sit on multiples of 0x10 except 0xF1, so values between them, such
                // as 0x11, fall through to the generic message.
                case 0x10:
                    return "RcpPlus:\"Invalid version\"";
                case 0x20:
                    return "RcpPlus:\"Not registered\"";
                case 0x21:
                    return "RcpPlus:\"Invalid client id\"";
                case 0x30:
                    return "RcpPlus:\"Invalid method\"";
                case 0x40:
                    return "RcpPlus:\"Invalid cmd\"";
                case 0x50:
                    return "RcpPlus:\"Invalid access type\"";
                case 0x60:
                    return "RcpPlus:\"Invalid data type\"";
                case 0x70:
                    return "RcpPlus:\"Write error\"";
                case 0x80:
                    return "RcpPlus:\"Packet size\"";
                case 0x90:
                    return "RcpPlus:\"Read not supported\"";
                case 0xA0:
                    return "RcpPlus:\"Invalid authorization level\"";
                case 0xB0:
                    return "RcpPlus:\"Invalid session id\"";
                case 0xC0:
                    return "RcpPlus:\"Try later\"";
                case 0xD0:
                    return "RcpPlus:\"Timeout\"";
                case 0xE0: /* Connection denied because no license is available */
                    return "RcpPlus:\"No license\"";
                case 0xF0:
                    return "RcpPlus:\"Command specific\"";
                case 0xF1:
                    return "RcpPlus:\"Address format\"";
                // SDK ids begin at 0x101 and are grouped by the second hex digit: 0x101 to 0x110
                // are general, 0x12x ended sessions, 0x13x dropped connections and 0x14x TLS
                // setup.
                case 0x101:
                    return "RcppSDK:\"Response timeout\"";
                case 0x102:
                    return "RcppSDK:\"Bad parameter\"";
                case 0x103:
                    return "RcppSDK:\"Registration failed\"";
                case 0x104:
                    return "RcppSDK:\"Invalid address\"";
                case 0x105:
                    return "RcppSDK:\"Address not found\"";
                case 0x106:
                    return "RcppSDK:\"Extension mismatch\"";
                case 0x107:
                    return "RcppSDK:\"Connection reset\"";
                case 0x108:
                    return "RcppSDK:\"Connection error\"";
                case 0x109:  /* there is no data in receive buffer */
                    return "RcppSDK:\"Would block\"";
                case 0x110:
                    return "RcppSDK:\"Content validation failed\"";
                case 0x121:  /* TLS connection (I session) was terminated */
                    return "RcppSDK:\"I session end\"";
                case 0x122:  /* TLS connection (I session) was terminated */
                    return "RcppSDK:\"I application disconnect\"";
                case 0x123:  /* TLS connection (I session) was terminated */
                    return "RcppSDK:\"I connection release\"";
                case 0x124:  /* TLS connection (I session) was terminated */
                    return "RcppSDK:\"I session timeout\"";
                case 0x125:  /* TLS connection (I session) was terminated */
                    return "RcppSDK:\"I connection suspend\"";
                case 0x131:  /* connection was terminated by Socket Error */
                    return "RcppSDK:\"Socket error\"";
                case 0x132:  /* connection was terminated by TPTK MAC key mismatch */
                    return "RcppSDK:\"TPTK mismatch\"";
                // The TLS setup failures run from 0x140 to 0x144; 0x145 and above have no fixed
                // entry.
                case 0x140:  /* TLS handshake error */
                    return "RcppSDK:\"TLS handshake\"";
                case 0x141:  /* TLS temporary key generation error */
                    return "RcppSDK:\"TLS temporary key\"";
                case 0x142:  /* TLS no common cipher spec error */
                    return "RcppSDK:\"TLS no common cipher spec\"";
                case 0x143:  /* TLS no client certificate was found */
                    return "RcppSDK:\"TLS client certificate not found\"";
                case 0x144:  /* TLS invalid client certificate was passed */
                    return "RcppSDK:\"TLS invalid client certificate\"";
                // Messages in the 0x2xx range carry no prefix, only the quoted text.
                case 0x201:
                    return "\"Repository read error\"";
                case 0x202:
                    return "\"Repository write error\"";
                case 0x210:
                    return "\"Value is null\"";
                case 0x211:
                    return "\"Device locked\"";
                case 0x240:
                    return "\"Invalid cmd\"";
                case 0x250:
                    // 0x250 is the highest fixed id, so 0x251 to 0xEFFF and anything above 0xF008
                    // reach the generic text.
                    return "\"Connection not encrypted\"";

                default:
                    // Reached only when no fixed id matched; the command-specific range is picked
                    // out here before the opcode is inspected.
                    switch (id)
                    {
                        // All nine ids share one path; which of them get a message depends on the
                        // command group.
                        case 0xF000:
                        case 0xF001:
                        case 0xF002:
                        case 0xF003:
                        case 0xF004:
                        case 0xF005:
                        case 0xF006:
                        case 0xF007:
                        case 0xF008:
                            // Masks off the low 16 bits and shifts the high word down. Example:
                            // opCode 0x0BE90012 gives 0x0BE9, so id 0xF002 returns the "already
                            // exists" message.
                            switch ((ushort)((0xffff0000 & opCode) >> 16))
                            {
                                // Certificate command group: ids 0xF000 to 0xF006 have messages,
                                // while 0xF007 and 0xF008 leave this switch and reach the generic
                                // text.
                                case 0xbe9:
                                    switch (id)
                                    {
                                        case 0xF000:
                                            return "CERTIFICATE_CMD_ERROR_FAIL";
                                        case 0xF001:
                                            return "CERTIFICATE_CMD_ERROR_INV_ARGS";
                                        case 0xF002:
                                            return "The certificate or key already exists.";
                                        case 0xF003:
                                            return "The format of the certificate or key is invalid.";
                                        case 0xF004:
                                            return "No matching certificate was found for the uploaded key. Please upload the certificate before the key.";
                                        case 0xF005:
                                            return "No more keys can be added to the list.";
                                        case 0xF006:
                                            return "There is no certificate storage space available.";
                                        default:
                                            break;
                                    }
                                    break;
                                // In this group 0xF000 has no entry and reaches the generic text,
                                // while 0xF001 to 0xF008 each have a message.
                                case 0xd0a4:
                                    switch (id)
                                    {
                                        case 0xF001:
                                            return "Provided invalid credentials for device";
                                        case 0xF002:
                                            return "Invalid connection parameters";
                                        case 0xF003:
                                            return "Device not found";
                                        case 0xF004:
                                            return "Device RCP error";
                                        case 0xF005:
                                            return "Insufficient license channels available";
                                        case 0xF006:
                                            return "Device is already managed by VRM";
                                        case 0xF007:
                                            return "Adding device to database failed";
                                        case 0xF008:
                                            return "Incompatible device type";
                                        default:
                                            break;
                                    }
                                    break;
                            }
                            // Every break out of the nested switches lands on the shared generic
                            // return below.
                            break;
                    }
                    // X4 pads to at least four hex digits, so id 0x55 gives "Unknown error. Err.
                    // ID: 0x0055"; a negative id prints as eight digits.
                    return "Unknown error. Err. ID: " + $"0x{id:X4}";
            }
        }
    }
}
