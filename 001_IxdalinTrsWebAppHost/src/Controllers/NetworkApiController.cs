/*
 * Reads and writes the network settings of one or more cameras by sending numbered configuration
 * commands through the host's camera service, and reports one result per camera through an
 * asynchronous operation. Each endpoint first validates its input on the request thread, then gets
 * an operation id, a shared results map and a per-camera callback from PrepareAsyncOperation. Work
 * runs in a background task that handles all cameras concurrently, and ExecuteOperationAsync turns
 * that task and the results map into the HTTP response. Reads turn command replies into address
 * lists, while writes send the enable flags, DNS, DHCP, addresses and finally an apply command, in
 * that order.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.Openface.Generated.Controllers;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.Net.KaitaiStructs;
using Mivotra.Net.KaitaiStructs.Primitives;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers
{
    /// <summary>
    /// Overrides the generated network endpoints. Every camera command goes through the
    /// ReadRcpAsync and WriteRcpAsync extensions, with an OpCode member naming the setting and an
    /// integer index picking a slot within it.
    /// </summary>
    public class NetworkApiController : Mivotra.Config.Openface.Generated.Controllers.NetworkApiController
    {
        /// <summary>
        /// Structured logger used for per-camera progress and for failures that are logged but not
        /// treated as fatal.
        /// </summary>
        private ILogger<NetworkApiController> Logger { get; }
        
        /// <summary>
        /// Supplies CameraService, which carries the camera commands, and AccessManagementService,
        /// used after an update to find the camera again and refresh its stored URL.
        /// </summary>
        private IHostService HostService { get; }

        /// <summary>
        /// Passed to both PrepareAsyncOperation and ExecuteOperationAsync so that the operation
        /// results can be published.
        /// </summary>
        private IEventBrokerService EventBroker { get; }

        /// <summary>
        /// Command identifiers sent with each read or write; the numeric values are passed through
        /// as they are and must match what the camera expects.
        /// </summary>
        internal enum OpCode : uint
        {
            CONF_DHCP_VAL = 11469104,
            CONF_IP_STR = 8130608,
            CONF_SUBNET_STR = 8196144,
            CONF_GATEWAY_IP_STR = 8327216,
            CONF_IP_V6_STR = 184946736,
            CONF_IP_V6_PREFIX_LEN = 184877360,
            CONF_GATEWAY_IP_V6_STRING = 185667632,
            CONF_STATELESS_IP_V6_STRINGS = 219484208,
            CONF_DNS_SERVER_IP_STRING = 189337648,
            CONF_MAC_ADDRESS = 12323888,
            CONF_IPV4_ENABLE = 217057328,
            CONF_IPV6_ENABLE = 219678768,
            CONF_APPLY_NETWORK_SETTINGS = 213780528,

        }

        /// <summary>
        /// Slot index for CONF_DNS_SERVER_IP_STRING. Because Secondary is 2, iterating the enum
        /// reads slots 0 and 2, and the write loops send the first DNS entry to slot 0 and the
        /// second to slot 2.
        /// </summary>
        internal enum DnsType
        {
            Primary,
            Secondary = 2,
        }

        /// <summary>
        /// Slot index for the IPv4 address, subnet and gateway commands. GetCamerasNetwork iterates
        /// all three values, 0 to 2, and reads each slot.
        /// </summary>
        internal enum IPv4Type
        {
            Default,
            PrimaryIP,
            AutoIp,
        }

        /// <summary>
        /// Bit flags, so IPv4 and IPv6 can be set together (value 3) and later mapped to a
        /// NetworkProtocol.
        /// </summary>
        [Flags]
        internal enum IpMode
        {
            IPv4 = 1 << 0,
            IPv6 = 1 << 1
        }

        /// <summary>
        /// Stores the injected services; no camera work happens until an endpoint is called.
        /// </summary>
        public NetworkApiController(ILogger<NetworkApiController> logger, IHostService host, IEventBrokerService eventBrokerService)
        {
            this.Logger = logger;
            this.HostService = host;
            this.EventBroker = eventBrokerService;
        }

        /// <summary>
        /// Builds a NetworkConfiguration per camera from several reads and reports it through the
        /// callback. A camera whose processing stops early gets no success result from this method.
        /// </summary>
        public override async Task<IActionResult> GetCamerasNetwork([FromQuery (Name="cameraIds")][System.ComponentModel.DataAnnotations.Required]List<System.Guid> cameraIds, [FromQuery (Name="sync")]bool? sync)
        {
            (Guid operationId, ConcurrentDictionary<Guid, OperationResult> results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(EventBroker, sync);

            // All camera work runs off the request thread; ExecuteOperationAsync decides how the
            // caller sees this task.
            Task getConfigurationTask = Task.Run(async () =>
            {
                // Handles one camera from start to finish. The lambda returns early on any fatal
                // read failure and invokes the callback with the gathered configuration only at
                // the end.
                Func<Guid, Task> processRequest = async (cameraId) =>
                {
                    Logger.LogInformation("Getting network configuration for camera {CameraId} with operation id {OperationId}", cameraId, operationId);

                    // Mode starts empty and gains a flag for each address family that is enabled
                    // or whose status could not be read.
                    IpMode mode = 0;
                    bool dhcp = false;
                    List<NetworkIPv4Address> ipv4 = new List<NetworkIPv4Address>();
                    List<NetworkIPv6Address> ipv6 = new List<NetworkIPv6Address>();
                    List<string> dns = new List<string>();

                    // DHCP state is the first read and the only one whose failure ends processing
                    // without a log line here.
                    var (dhcpVal, dhcpError) = await this.ReadRcpAsync<TOctet, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DHCP_VAL, 0, sync, callback).ConfigureAwait(false);

                    if (dhcpVal == null || dhcpError is not null)
                    {
                        return;
                    }

                    // Any nonzero octet counts as DHCP on, so 1 or 255 both give true.
                    dhcp = dhcpVal.Value != 0;

                    // The enable reads do not pass the callback, so a failure here does not go to
                    // the per-camera result.
                    var (ipv4Enable, ipv4EnableError) = await this.ReadRcpAsync<TDword, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV4_ENABLE, 0, sync).ConfigureAwait(false);
                    // If the enable state cannot be read, the family is still treated as enabled
                    // so that its addresses are still queried.
                    if (ipv4Enable == null || ipv4EnableError is not null)
                    {
                        Logger.LogError("Failed to read IPv4 enable status for camera {CameraId}", cameraId);
                        mode |= IpMode.IPv4;
                    }
                    else
                    {
                        // Only an exact 1 enables the family; a successful read of 0 or any other
                        // value leaves the flag clear.
                        if (ipv4Enable.Value == 1)
                        {
                            mode |= IpMode.IPv4;

                        }
                    }

                    // Same pattern as the IPv4 enable read, with the same fallback to enabled on
                    // failure.
                    var (ipv6Enable, ipv6EnableError) = await this.ReadRcpAsync<TDword, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV6_ENABLE, 0, sync).ConfigureAwait(false);
                    if (ipv6Enable == null || ipv6EnableError is not null)
                    {
                        Logger.LogError("Failed to read IPv6 enable status for camera {CameraId}", cameraId);
                        mode |= IpMode.IPv6;
                    }
                    else
                    {
                        if (ipv6Enable.Value == 1)
                        {
                            mode |= IpMode.IPv6;

                        }
                    }

                    // Each of the three IPv4 slots is read in turn, and each gives at most one
                    // address entry.
                    if (mode.HasFlag(IpMode.IPv4))
                    {
                        // Enum.GetValues yields Default, PrimaryIP and AutoIp, so indexes 0, 1 and
                        // 2 are queried for address, subnet and gateway.
                        foreach (IPv4Type ipType in Enum.GetValues(typeof(IPv4Type)))
                        {
                            // A failed read in any slot returns from the whole camera lambda, so
                            // entries gathered from earlier slots are dropped and no result is
                            // sent here.
                            var (ip, ipError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_STR, (int)ipType, sync, callback).ConfigureAwait(false);
                            if (ip == null || ipError is not null) {
                                Logger.LogError("Failed to read IPv4 address for camera {CameraId} and type {IPv4Type}", cameraId, ipType);
                                return;
                            }

                            var (subnet, subnetError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_SUBNET_STR, (int)ipType, sync, callback).ConfigureAwait(false);
                            if (subnet == null || subnetError is not null) {
                                Logger.LogError("Failed to read IPv4 subnet for camera {CameraId} and type {IPv4Type}", cameraId, ipType);
                                return;
                            }

                            var (gateway, gatewayError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_GATEWAY_IP_STR, (int)ipType, sync, callback).ConfigureAwait(false);
                            if (gateway == null || gatewayError is not null) {
                                Logger.LogError("Failed to read IPv4 gateway for camera {CameraId} and type {IPv4Type}", cameraId, ipType);
                                return;
                            }

                            if (ip is not null && subnet is not null)
                            {
                                // When the address string itself is null, both filters are skipped
                                // and an entry with an empty address is added.
                                if (ip.Value is not null)
                                {
                                    if (ip.Value.Equals("0.0.0.0", StringComparison.OrdinalIgnoreCase))
                                    {
                                        Logger.LogInformation("Skipped 0.0.0.0 address for {CameraId} and type {IPv4Type}", cameraId, ipType);
                                        continue;
                                    }

                                    // If Default and PrimaryIP report the same address, only the
                                    // first one seen is kept, because later slots are compared
                                    // against the list built so far.
                                    if (ipv4.Any(existing => ip.Value.Equals(existing.Address, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        Logger.LogInformation("Skipped duplicated address {Address} for {CameraId} and type {IPv4Type}", ip.Value, cameraId, ipType);
                                        continue;
                                    }
                                }

                                ipv4.Add(new NetworkIPv4Address()
                                {
                                    Address = ip?.Value ?? string.Empty,
                                    PrefixLength = GetPrefixLengthFromSubnetMask(subnet.Value),
                                    Gateway = gateway?.Value ?? string.Empty,
                                });
                            }
                        }
                    }

                    // IPv6 reads one configured address from slot 0, then adds any stateless
                    // addresses the camera reports.
                    if (mode.HasFlag(IpMode.IPv6))
                    {
                        // Address, gateway and prefix length are each required; a failure in any
                        // of them ends this camera's processing.
                        var (ip, ipError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_V6_STR, 0, sync, callback).ConfigureAwait(false);
                        if (ip == null || ipError is not null) {
                            Logger.LogError("Failed to read IPv6 address for camera {CameraId}", cameraId);
                            return;
                        }

                        var (gateway, gatewayError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_GATEWAY_IP_V6_STRING, 0, sync, callback).ConfigureAwait(false);
                        if (gateway == null || gatewayError is not null) {
                            Logger.LogError("Failed to read IPv6 gateway for camera {CameraId}", cameraId);
                            return;
                        }

                        // The prefix length is read as a single octet, so it lies between 0 and
                        // 255.
                        var (prefixLength, prefixLengthError) = await this.ReadRcpAsync<TOctet, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_V6_PREFIX_LEN, 0, sync, callback).ConfigureAwait(false);
                        if (prefixLength == null || prefixLengthError is not null) {
                            Logger.LogError("Failed to read IPv6 prefix length for camera {CameraId}", cameraId);
                            return;
                        }

                        // The stateless list is optional. It is read without the callback, and a
                        // failure only logs and leaves statelessIpString unusable for the parsing
                        // below.
                        var (statelessIpString, statelessIpError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_STATELESS_IP_V6_STRINGS, 0, sync).ConfigureAwait(false);
                        if (statelessIpError is not null)
                        {
                            Logger.LogError("Failed to read stateless IPv6 configuration for camera {CameraId}", cameraId);
                        }

                        // The configured address is added even if its string is empty, with a
                        // missing prefix becoming 0 and a missing gateway becoming an empty
                        // string.
                        if (ip is not null && prefixLength is not null)
                        {
                            ipv6.Add(new NetworkIPv6Address()
                            {
                                Address = ip?.Value ?? string.Empty,
                                PrefixLength = prefixLength?.Value ?? 0,
                                Gateway = gateway?.Value ?? string.Empty,
                            });
                        }

                        // Stateless entries are added after the configured address and never carry
                        // a gateway.
                        if (statelessIpString is not null && statelessIpString.Value is not null)
                        {
                            // Entries may be separated by commas, spaces or both; empty pieces are
                            // dropped, so "a/64, b/64" yields two entries.
                            char[] delimiters = [',', ' '];
                            char[] slashSeparator = ['/'];
                            foreach (var statelessAddress in statelessIpString.Value.Split(delimiters, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // Each entry is expected to be address/prefix. For example,
                                // 2001:db8::5/64 splits into "2001:db8::5" and "64".
                                var parts = statelessAddress.Split(slashSeparator, StringSplitOptions.RemoveEmptyEntries);

                                int statelessPrefixLength = 0;
                                // If the slash or the number is missing, for example a bare
                                // "2001:db8::5" or "2001:db8::5/x", the prefix is logged and set
                                // to 0 instead of dropping the address.
                                if (parts.Length < 2 || string.IsNullOrEmpty(parts[1]) || !int.TryParse(parts[1], out statelessPrefixLength))
                                {
                                    Logger.LogError("Failed to parse prefix length from stateless ipv6 address {StatelessAddress} for camera {CameraId}. Defaulting prefix length to 0.", statelessAddress, cameraId);
                                    statelessPrefixLength = 0;
                                }
                                ipv6.Add(new NetworkIPv6Address()
                                {
                                    Address = parts[0],
                                    PrefixLength = statelessPrefixLength,
                                    Gateway = string.Empty
                                });
                            }
                        
                        }
                    }

                    // Iterating DnsType reads slots 0 and 2. A failed read ends the camera's
                    // processing, while an empty or unparsable value only skips that server.
                    foreach (DnsType dnsType in Enum.GetValues(typeof(DnsType)))
                    {
                        var (dnsAddress, dnsError) = await this.ReadRcpAsync<PStringASCII, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DNS_SERVER_IP_STRING, (int)dnsType, sync, callback).ConfigureAwait(false);
                        if (dnsAddress == null || dnsError is not null) {
                            Logger.LogError("DNS server configuration can not be read for {CameraId} and dns type {DnsType}", cameraId, dnsType);
                            return;
                        }

                        // An empty string means the slot is unset, so nothing is added and nothing
                        // is logged.
                        if (!string.IsNullOrEmpty(dnsAddress.Value))
                        {
                            // The value is only checked to be an IPv4 or IPv6 literal; the parsed
                            // address is discarded and the original string is stored.
                            if (System.Net.IPAddress.TryParse(dnsAddress.Value, out var _))
                            {
                                dns.Add(dnsAddress.Value);
                            }
                            else
                            {
                                Logger.LogError("Failed to parse dns server {DnsAddress} for camera {CameraId} and dns type {DnsType}", dnsAddress.Value, cameraId, dnsType);
                            }
                        }
                    }

                    // If both enable reads succeed with values other than 1, mode stays 0 and the
                    // protocol is reported as Unknown.
                    NetworkProtocol protocol = mode switch
                    {
                        IpMode.IPv4 => NetworkProtocol.IPv4,
                        IpMode.IPv6 => NetworkProtocol.IPv6,
                        IpMode.IPv4 | IpMode.IPv6 => NetworkProtocol.IPv4IPv6,
                        _ => NetworkProtocol.Unknown
                    };

                    // The lists are handed over as built here and are not copied; each camera has
                    // its own lists because they are created inside the lambda.
                    callback?.Invoke(
                        cameraId, 
                        OperationResultFactory.CreateOk(
                            "application/vnd.mivotra.camera-network-result-map+json",
                            new NetworkConfiguration()
                            {
                                Protocol = protocol,
                                Dhcp = dhcp,
                                Ipv4 = ipv4,
                                Ipv6 = ipv6,
                                Dns = dns
                            }
                        )
                    );
                };

                // Cameras run concurrently, and one camera's early return does not stop the
                // others.
                await Task.WhenAll(cameraIds.Select(processRequest)).ConfigureAwait(false);
            });
            
            // Every requested id is passed so that ExecuteOperationAsync can match results against
            // the full camera list.
            return await this.ExecuteOperationAsync(getConfigurationTask, operationId, results, cameraIds, EventBroker, "application/vnd.mivotra.operation-result-map+json", sync).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies one shared configuration to every listed camera. Only the enable flags, DNS
        /// servers and DHCP are written, followed by the apply command; no addresses are sent.
        /// </summary>
        public override async Task<IActionResult> UpdateCamerasNetwork([FromQuery (Name="cameraIds")][System.ComponentModel.DataAnnotations.Required]List<System.Guid> cameraIds, [FromBody]CommonNetworkConfiguration commonNetworkConfiguration, [FromQuery (Name="sync")]bool? sync)
        {
            // All checks happen before any operation is created, so a rejected request sends no
            // commands to any camera.
            if (commonNetworkConfiguration is null)
            {
                return this.BadRequestProblem("CommonNetworkConfiguration must be valid");
            }

            // This is true when the value matches none of the defined NetworkProtocol members,
            // such as an out-of-range number cast to the enum.
            if (Enum.GetValues(typeof(NetworkProtocol)).Cast<NetworkProtocol>().All(p => p != commonNetworkConfiguration.Protocol))
            {
                return this.BadRequestProblem($"NetworkProtocol {commonNetworkConfiguration.Protocol} is not valid");
            }
            // Requests with DHCP off are rejected because this endpoint carries no addresses, so
            // by this point Dhcp is always true.
            if (!commonNetworkConfiguration.Dhcp)
            {
                return this.BadRequestProblem("Disabling DHCP without valid IP configuration makes camera unreachable");
            }
            // A null DNS list is allowed and means no DNS writes; an empty list behaves the same
            // way.
            if (commonNetworkConfiguration.Dns is not null)
            {
                // The limit of two follows the two DNS slots, 0 and 2.
                if (commonNetworkConfiguration.Dns.Count > 2)
                {
                    return this.BadRequestProblem("Only primary and secondary DNS servers are supported");
                }
                foreach (var dns in commonNetworkConfiguration.Dns)
                {
                    // The address byte length selects the rule set, 4 bytes for IPv4 and 16 for
                    // IPv6, so each server is checked against the reserved ranges of its own
                    // family.
                    if (!System.Net.IPAddress.TryParse(dns, out var ipAddress) ||
                        (ipAddress.GetAddressBytes().Length == 4 && IsInvalidOrReservedIPv4(ipAddress)) ||
                        (ipAddress.GetAddressBytes().Length == 16 && IsInvalidOrReservedIPv6(ipAddress)))
                    {
                        return this.BadRequestProblem("Invalid DNS server address: " + dns);
                    }
                }
            }

            (Guid operationId, ConcurrentDictionary<Guid, OperationResult> results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(EventBroker, sync);

            // The payloads are built once and shared by all cameras, which only read them.
            var (ipv4EnabledRequest, ipv6EnabledRequest) = GetEnabledPayloads(commonNetworkConfiguration.Protocol);
            // The apply command payload is the value 1 as four big-endian bytes: 00 00 00 01.
            var applyRequest = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(applyRequest, 1);
            // DHCP is sent as a single byte, unlike the four-byte enable and apply payloads.
            var dhcpRequest = new[] {(byte) (commonNetworkConfiguration.Dhcp ? 1 : 0)};

            // The order of writes per camera is IPv4 enable, IPv6 enable, DNS, DHCP, then apply,
            // so the apply command comes after every other setting.
            Task updateConfigurationTask = Task.Run(async () =>
            {
                Func<Guid, Task> processRequest = async (cameraId) =>
                {
                    // Enable writes omit the callback, and their failures are only logged as
                    // warnings, so the camera is still processed further.
                    OperationResult error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV4_ENABLE, 0, ipv4EnabledRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogWarning("Failed to configure IPv4 support for camera {CameraId}: {Error}", cameraId, error);
                    }

                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV6_ENABLE, 0, ipv6EnabledRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogWarning("Failed to configure IPv6 support for camera {CameraId}: {Error}", cameraId, error);
                    }

                    // The null-safe count makes a missing DNS list mean zero iterations.
                    for (int i = 0; i < (commonNetworkConfiguration?.Dns?.Count ?? 0); i++)
                    {
                        // The first entry goes to slot 0 and any second entry to slot 2.
                        DnsType dnsType = i == 0 ? DnsType.Primary : DnsType.Secondary;
                        string dnsAddress = commonNetworkConfiguration.Dns[i];
                        // The address is sent as its ASCII bytes with no terminator added here. A
                        // failed DNS write ends this camera before DHCP and apply are sent.
                        error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DNS_SERVER_IP_STRING, (int)dnsType, System.Text.Encoding.ASCII.GetBytes(dnsAddress), sync, callback).ConfigureAwait(false)).Error;
                        if (error is not null)
                        {
                            Logger.LogError("Failed to configure DNS server {Dns} for camera {CameraId}: {Error}", dnsAddress, cameraId, error);
                            return;
                        }
                    }

                    // A failed DHCP write ends the camera before the apply command is sent.
                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DHCP_VAL, 0, dhcpRequest, sync, callback).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogError("Failed to configure DHCP for camera {CameraId}: {Error}", cameraId, error);
                        return;
                    }

                    // A failed apply is logged only at information level, and the camera is still
                    // reported as OK below.
                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_APPLY_NETWORK_SETTINGS, 0, applyRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogInformation("Possible failure on apply network settings for camera {CameraId}: {Error}", cameraId, error);
                    }

                    // The success result carries neither content type nor body.
                    callback?.Invoke(cameraId, OperationResultFactory.CreateOk(null, null));
                };


                // Cameras are processed concurrently and independently of each other.
                await Task.WhenAll(cameraIds.Select(processRequest)).ConfigureAwait(false);
            });
            
            // Results are matched against the request's camera ids.
            return await this.ExecuteOperationAsync(updateConfigurationTask, operationId, results, cameraIds, EventBroker, "application/vnd.mivotra.operation-result-map+json", sync).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a separate configuration to each camera, keyed by camera id string. Static
        /// addresses are written here, and afterwards the camera is found again on the network and
        /// its stored URL updated.
        /// </summary>
        public override async Task<IActionResult> UpdateCamerasNetworkMap([FromBody]Dictionary<string, NetworkConfiguration> requestBody, [FromQuery (Name="sync")]bool? sync)
        {
            // An empty map is rejected, as is a missing one.
            if (requestBody == null || requestBody.Count == 0)
            {
                return this.BadRequestProblem("NetworkConfiguration must be valid");
            }
            var cameraConfiguration = new Dictionary<Guid, NetworkConfiguration>();
            // Validation stops at the first invalid entry and returns its error, so no camera is
            // touched if any entry fails.
            foreach (var kvp in requestBody)
            {
                // ValidateConfiguration also replaces null Ipv4, Ipv6 and Dns lists with empty
                // ones, which the loops below rely on.
                var validationError = ValidateConfiguration(kvp.Key, kvp.Value);
                if (validationError is not null)
                {
                    Logger.LogError("Invalid network configuration for camera {CameraId}: {Error}", kvp.Key, validationError);
                    return validationError;
                }
                // Guid.Parse cannot fail here because ValidateConfiguration has already checked
                // the key with Guid.TryParse.
                cameraConfiguration.Add(Guid.Parse(kvp.Key), kvp.Value);
            }

            (Guid operationId, ConcurrentDictionary<Guid, OperationResult> results, Action<Guid, OperationResult> callback) = this.PrepareAsyncOperation(EventBroker, sync);
            // This is the same four-byte apply payload as in UpdateCamerasNetwork, shared by all
            // cameras.
            var applyRequest = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(applyRequest, 1);

            Task updateConfigurationTask = Task.Run(async () =>
            {
                // The per-camera order is enable flags, DHCP, DNS, IPv4, IPv6 and apply, then
                // rediscovery when DHCP is on, then a URL update.
                Func<KeyValuePair<Guid, NetworkConfiguration>, Task> processRequest = async (kvp) =>
                {
                    Guid cameraId = kvp.Key;
                    NetworkConfiguration config = kvp.Value;
                    Logger.LogInformation("Updating network configuration for camera {CameraId} {Config} ", cameraId, config);

                    // The payloads are computed per camera because each entry can carry its own
                    // protocol.
                    var (ipv4EnabledRequest, ipv6EnabledRequest) = GetEnabledPayloads(config.Protocol);
                    OperationResult error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV4_ENABLE, 0, ipv4EnabledRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogWarning("Failed to configure IPv4 support for camera {CameraId}: {Error}", cameraId, error);
                    }

                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IPV6_ENABLE, 0, ipv6EnabledRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogWarning("Failed to configure IPv6 support for camera {CameraId}: {Error}", cameraId, error);
                    }

                    // DHCP is written before DNS here. A failure returns without logging at this
                    // level, and the callback passed to the write is the only other path for it.
                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DHCP_VAL, 0, [(byte) (config.Dhcp ? 1 : 0)], sync, callback).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        return;
                    }
                    // DNS entries are written to slots 0 and 2 as ASCII bytes, and a failure ends
                    // this camera.
                    for (int i = 0; i < (config.Dns?.Count ?? 0); i++)
                    {
                        DnsType dnsType = i == 0 ? DnsType.Primary : DnsType.Secondary;
                        error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_DNS_SERVER_IP_STRING, (int)dnsType, System.Text.Encoding.ASCII.GetBytes(config.Dns[i]), sync, callback).ConfigureAwait(false)).Error;
                        if (error is not null)
                        {
                            Logger.LogError("Failed to configure DNS server {Dns} for camera {CameraId}: {Error}", config.Dns[i], cameraId, error);
                            return;
                        }
                    }
                    // These hold the last address written for each family and are later used for
                    // the URL update. Under DHCP they may be replaced by the detected addresses.
                    string? addressIPv4 = null;
                    string? addressIPv6 = null;
                    // Validation allows at most one IPv4 entry, so this loop runs zero or one
                    // time.
                    foreach (var ipv4 in config.Ipv4)
                    {
                        addressIPv4 = ipv4.Address;
                        if (!string.IsNullOrEmpty(addressIPv4))
                        {
                            // The address and the subnet are written to slot 1.
                            error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_STR, 1, System.Text.Encoding.ASCII.GetBytes(addressIPv4), sync, callback).ConfigureAwait(false)).Error;
                            if (error is not null)
                            {
                                Logger.LogError("Failed to configure IPv4 address {Address} for camera {CameraId}: {Error}", addressIPv4, cameraId, error);
                                return;
                            }
                        }
                        if (ipv4.PrefixLength > 0)
                        {
                            string subnetMask = GetSubnetMaskFromPrefixLength(ipv4.PrefixLength);

                            error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_SUBNET_STR, 1, System.Text.Encoding.ASCII.GetBytes(subnetMask), sync, callback).ConfigureAwait(false)).Error;
                            if (error is not null)
                            {
                                Logger.LogError("Failed to configure IPv4 subnet {Subnet} for camera {CameraId}: {Error}", subnetMask, cameraId, error);
                                return;
                            }
                        }
                        if (!string.IsNullOrEmpty(ipv4.Gateway))
                        {
                            // The IPv4 gateway is written to slot 0.
                            error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_GATEWAY_IP_STR, 0, System.Text.Encoding.ASCII.GetBytes(ipv4.Gateway), sync, callback).ConfigureAwait(false)).Error;
                            if (error is not null)
                            {

                                Logger.LogError("Failed to configure IPv4 gateway {Gateway} for camera {CameraId}: {Error}", ipv4.Gateway, cameraId, error);
                                return;
                            }
                        }
                    }
                    // Validation allows at most one IPv6 entry. Each entry's address and prefix
                    // length are always sent, and the gateway only when it is present.
                    foreach (var ipv6 in config.Ipv6)
                    {
                        addressIPv6 = ipv6.Address;

                        error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_V6_STR, 0, System.Text.Encoding.ASCII.GetBytes(addressIPv6), sync, callback).ConfigureAwait(false)).Error;
                        if (error is not null)
                        {
                            Logger.LogError("Failed to configure IPv6 address {Address} for camera {CameraId}: {Error}", addressIPv6, cameraId, error);
                            return;
                        }
                        // The prefix length is sent as one octet; the cast keeps only the low 8
                        // bits of the integer.
                        error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_IP_V6_PREFIX_LEN, 0, [(byte)ipv6.PrefixLength], sync, callback).ConfigureAwait(false)).Error;

                        if (error is not null)
                        {
                            Logger.LogError("Failed to configure IPv6 prefix length {PrefixLength} for camera {CameraId}: {Error}", ipv6.PrefixLength, cameraId, error);
                            return;
                        }
                        if (!string.IsNullOrEmpty(ipv6.Gateway))
                        {

                            error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_GATEWAY_IP_V6_STRING, 0, System.Text.Encoding.ASCII.GetBytes(ipv6.Gateway), sync, callback).ConfigureAwait(false)).Error;
                            if (error is not null)
                            {
                                Logger.LogError("Failed to configure IPv6 gateway {Gateway} for camera {CameraId}: {Error}", ipv6.Gateway, cameraId, error);
                                return;
                            }
                        }
                    }

                    // As in the shared update, an apply failure is logged at information level
                    // only and processing continues.
                    error = (await this.WriteRcpAsync<EmptyResponse, OpCode>(HostService.CameraService, Logger, cameraId, OpCode.CONF_APPLY_NETWORK_SETTINGS, 0, applyRequest, sync).ConfigureAwait(false)).Error;
                    if (error is not null)
                    {
                        Logger.LogInformation("Possible failure on apply network settings for camera {CameraId}: {Error}", cameraId, error);
                    }

                   
                    // This stays null until rediscovery or the URL update sets it; a null value
                    // falls through to the bad-request result at the end.
                    OperationResult? result = null;
                    
                    // With DHCP on, the camera's new address is unknown, so it is searched for on
                    // the network instead of using a written address.
                    if (config.Dhcp)
                    {
                        // GetTimeoutCts receives 30000 and the sync flag, and its token bounds the
                        // detection call; the source is disposed when this block ends.
                        using var cts = this.GetTimeoutCts(sync, 30000);

                        // A null return means the camera was not found and gives an internal-error
                        // result.
                        var currentInfo = await HostService.AccessManagementService.DetectCameraAsync(cameraId, cts.Token).ConfigureAwait(false);
                        if (currentInfo == null)
                        {
                            Logger.LogWarning("Failed to detect camera {CameraId} after enabling DHCP. Manual action may be required to reconnect the camera.", cameraId);
                            result = OperationResultFactory.CreateInternalServerError($"Failed to detect camera {cameraId} after enabling DHCP. Manual action may be required to reconnect the camera.", null, null);
                        }
                        else
                        {
                            // The detected addresses take the place of the written ones, and
                            // either may be null.
                            addressIPv4 = currentInfo?.UnitIpAddress;
                            addressIPv6 = currentInfo?.UnitIpv6Address;
                            Logger.LogInformation("Successfully detected camera {CameraId} after enabling DHCP {IpV4}/{IpV6}.",
                                cameraId, addressIPv4 ?? "unknown", addressIPv6 ?? "unknown");
                        }
                    }

                    // The URL is refreshed when at least one address is known. Its outcome
                    // replaces any earlier result, including a rediscovery error.
                    if (!string.IsNullOrEmpty(addressIPv4) || !string.IsNullOrEmpty(addressIPv6))
                    {
                        Logger.LogInformation("Camera {CameraId} network configuration updated successfully. New IP address: {IpV4}/{IpV6}",
                            cameraId, addressIPv4 ?? "unknown", addressIPv6 ?? "unknown");

                        // Both addresses are passed even when one is null, and a false return
                        // turns into an internal-error result.
                        if (!await HostService.AccessManagementService.UpdateCameraUrlAsync(cameraId, addressIPv4, addressIPv6).ConfigureAwait(false))
                        {
                            Logger.LogWarning("Failed to update camera URL for camera {CameraId}.", cameraId);
                            result = OperationResultFactory.CreateInternalServerError($"Failed to update camera URL for camera {cameraId}.", null, null);
                        }
                        else
                        {
                            result = OperationResultFactory.CreateOk(null, null);
                        }
                    }
                    // This is reached when no address is known and no earlier step set a result.
                    if (result is null)
                    {
                        result = OperationResultFactory.CreateBadRequest($"Failed to apply network settings", $"Network settings were applied for camera {cameraId} but no IP address was configured and DHCP is disabled. Manual action may be required to reconnect the camera.", null);
                    }
                    // Every camera that reaches this point gets exactly one result; early returns
                    // above skip it.
                    callback?.Invoke(cameraId, result);

                };
                // Cameras are processed concurrently from the parsed map.
                await Task.WhenAll(cameraConfiguration.Select(processRequest)).ConfigureAwait(false);
            });

            // The parsed Guid keys are the ids reported in the operation result.
            return await this.ExecuteOperationAsync(updateConfigurationTask, operationId, results, cameraConfiguration.Keys.ToList(), EventBroker, "application/vnd.mivotra.operation-result-map+json", sync).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the entry is acceptable, or a bad-request result for the first rule it
        /// breaks. It also replaces null address and DNS lists with empty lists.
        /// </summary>
        IActionResult? ValidateConfiguration(string cameraID, NetworkConfiguration networkConfiguration)
        {

            // The key must parse as a Guid; the parsed value is discarded here, and the caller
            // parses it again.
            if (!Guid.TryParse(cameraID, out _))
            {
                return this.BadRequestProblem($"Invalid camera id: {cameraID}");
            }

            // Each protocol needs either DHCP or at least one address of a matching family. For
            // example, IPv4 with Dhcp false and a null Ipv4 list fails because a null count
            // compared with 0 is false.
            var isProtocolValid = networkConfiguration.Protocol switch
            {
                NetworkProtocol.IPv4IPv6 => networkConfiguration.Dhcp || (networkConfiguration.Ipv4?.Count > 0 || networkConfiguration.Ipv6?.Count > 0),
                NetworkProtocol.IPv4 => networkConfiguration.Dhcp || (networkConfiguration.Ipv4?.Count > 0),
                NetworkProtocol.IPv6 => networkConfiguration.Dhcp || (networkConfiguration.Ipv6?.Count > 0),
                _ => false
            };

            if (!isProtocolValid)
            {
                return this.BadRequestProblem($"Invalid network configuration for camera {cameraID}, specify protocol matching configuration");
            }

            // Static IPv4 entries are only accepted with DHCP off and a protocol other than IPv6.
            if (networkConfiguration.Ipv4 != null && networkConfiguration.Ipv4.Count > 0)
            {
                // More than one IPv4 entry is rejected.
                if (networkConfiguration.Ipv4.Count > 1)
                {
                    return this.BadRequestProblem($"Only primary and secondary IPv4 addresses are supported for camera {cameraID}");
                }
                if (networkConfiguration.Protocol == NetworkProtocol.IPv6)
                {
                    return this.BadRequestProblem($"IPv4 configuration is not allowed when protocol is set to IPv6 for camera {cameraID}");
                }
                if (networkConfiguration.Dhcp)
                {
                    return this.BadRequestProblem($"IPv4 configuration is not allowed when DHCP is enabled for camera {cameraID}");
                }
                // Each address must parse and must not fall in a reserved IPv4 range. An IPv6
                // literal here fails because IsInvalidOrReservedIPv4 rejects anything that is not
                // 4 bytes.
                foreach (var ipv4 in networkConfiguration.Ipv4)
                {
                    if (!System.Net.IPAddress.TryParse(ipv4.Address, out var ipAddress) ||
                        IsInvalidOrReservedIPv4(ipAddress))
                    {
                        return this.BadRequestProblem($"Invalid IPv4 address: {ipv4.Address} for camera {cameraID}");
                    }
                    // The gateway is optional; when it is given, the same IPv4 rules apply to it.
                    if (!string.IsNullOrEmpty(ipv4.Gateway))
                    {
                        if (!System.Net.IPAddress.TryParse(ipv4.Gateway, out var gatewayAddress) ||
                            IsInvalidOrReservedIPv4(gatewayAddress))
                        {
                            return this.BadRequestProblem($"Invalid IPv4 gateway address: {ipv4.Gateway} for camera {cameraID}");
                        }
                    }
                }
            }
            else
            {
                // Normalised to an empty list so that later code can iterate and count it without
                // null checks.
                networkConfiguration.Ipv4 = [];
            }
            // The IPv6 rules mirror the IPv4 ones, with at most one entry, no IPv4-only protocol
            // and no DHCP.
            if (networkConfiguration.Ipv6 != null && networkConfiguration.Ipv6.Count > 0)
            {
                if (networkConfiguration.Ipv6.Count > 1)
                {
                    return this.BadRequestProblem($"Only primary and secondary IPv6 addresses are supported for camera {cameraID}");
                }
                if(networkConfiguration.Protocol == NetworkProtocol.IPv4)
                {
                    return this.BadRequestProblem($"IPv6 configuration is not allowed when protocol is set to IPv4 for camera {cameraID}");
                }
                if (networkConfiguration.Dhcp)
                {
                    return this.BadRequestProblem($"IPv6 configuration is not allowed when DHCP is enabled for camera {cameraID}");
                }
                // Addresses and optional gateways must parse and must pass the IPv6 reserved-range
                // check, which rejects any address that is not 16 bytes.
                foreach (var ipv6 in networkConfiguration.Ipv6)
                {
                    if (!System.Net.IPAddress.TryParse(ipv6.Address, out var ipAddress) || 
                        IsInvalidOrReservedIPv6(ipAddress))
                    {
                        return this.BadRequestProblem($"Invalid IPv6 address: {ipv6.Address} for camera {cameraID}");
                    }
                    if (!string.IsNullOrEmpty(ipv6.Gateway))
                    {
                        if (!System.Net.IPAddress.TryParse(ipv6.Gateway, out var gatewayAddress) ||
                            IsInvalidOrReservedIPv6(gatewayAddress))
                        {
                            return this.BadRequestProblem($"Invalid IPv6 gateway address: {ipv6.Gateway} for camera {cameraID}");
                        }
                    }
                }
            }
            else
            {
                // Normalised to empty for the same reason as Ipv4.
                networkConfiguration.Ipv6 = [];
            }

            // At most two servers are allowed, matching the two DNS slots written later.
            if (networkConfiguration.Dns != null)
            {
                if ( networkConfiguration.Dns.Count > 2)
                {
                    return this.BadRequestProblem($"Only primary and secondary DNS servers are supported for camera {cameraID}");
                }
                foreach (var dns in networkConfiguration.Dns)
                {
                    // The address family is chosen by byte length, so IPv4 and IPv6 servers can be
                    // mixed.
                    if (!System.Net.IPAddress.TryParse(dns, out var ipAddress) ||
                        (ipAddress.GetAddressBytes().Length == 4 && IsInvalidOrReservedIPv4(ipAddress)) ||
                        (ipAddress.GetAddressBytes().Length == 16 && IsInvalidOrReservedIPv6(ipAddress)))
                    {
                        return this.BadRequestProblem($"Invalid DNS server address: {dns} for camera {cameraID}");
                    }
                }
            }
            else
            {

                // Normalised to empty so that the DNS write loop can index it safely.
                networkConfiguration.Dns = [];
            }
            // This relies on the normalisation above, since both lists are non-null by now.
            if (!networkConfiguration.Dhcp && networkConfiguration.Ipv6.Count == 0 && networkConfiguration.Ipv4.Count == 0)
            {
                return this.BadRequestProblem($"DHCP disabled but no valid IPv4 or IPv6 provided for camera {cameraID}");
            }
            // Null signals success to UpdateCamerasNetworkMap.
            return null;
        }

        /// <summary>
        /// Counts the set bits across all bytes of the mask, so it returns the number of one bits,
        /// not the position of the first zero.
        /// </summary>
        static private int GetPrefixLengthFromSubnetMask(string subnetMask)
        {
            if (System.Net.IPAddress.TryParse(subnetMask, out var ipAddress))
            {
                byte[] bytes = ipAddress.GetAddressBytes();
                int prefixLength = 0;
                foreach (byte b in bytes)
                {
                    prefixLength += Convert.ToString(b, 2).Count(c => c == '1');
                }
                return prefixLength;
            }
            // A null or unparsable mask gives 0, the same value as an all-zero mask.
            return 0;
        }

        static private string GetSubnetMaskFromPrefixLength(int prefixLength)
        {
            // Prefix 0 is handled separately because C# masks a 32-bit shift count to 0, so 1u <<
            // 32 would give 1 and the mask would come out as all ones. For 24, 1u << 8 is 256,
            // minus 1 is 0xFF, and the complement is 0xFFFFFF00.
            uint mask = prefixLength == 0 ? 0 : ~((1u << (32 - prefixLength)) - 1);
            return new System.Net.IPAddress([
                (byte)((mask >> 24) & 0xFF),
                    (byte)((mask >> 16) & 0xFF),
                    (byte)((mask >> 8) & 0xFF),
                    (byte)(mask & 0xFF)
            ]).ToString();
        }


        /// <summary>
        /// Turns a protocol into the two enable payloads, each a four-byte big-endian 1 or 0. For
        /// example, IPv4 gives 00 00 00 01 for IPv4 and 00 00 00 00 for IPv6.
        /// </summary>
        static (byte[], byte[]) GetEnabledPayloads(NetworkProtocol protocol)
        {
            // Any protocol outside the three known values disables both families.
            var mode = protocol switch
            {
                NetworkProtocol.IPv4 => IpMode.IPv4,
                NetworkProtocol.IPv6 => IpMode.IPv6,
                NetworkProtocol.IPv4IPv6 => IpMode.IPv4 | IpMode.IPv6,
                _ => (IpMode)0
            };
            // Separate arrays are returned so that each enable write gets its own buffer.
            var ipv4EnabledData = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(ipv4EnabledData, (uint)(mode.HasFlag(IpMode.IPv4) ? 1 : 0));
            var ipv6EnabledData = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(ipv6EnabledData, (uint)(mode.HasFlag(IpMode.IPv6) ? 1 : 0));
            return (ipv4EnabledData, ipv6EnabledData);
        }

        /// <summary>
        /// Returns true for anything that is not a 4-byte address, or that falls in one of the
        /// ranges listed below; the checks look only at the leading octets.
        /// </summary>
        private static bool IsInvalidOrReservedIPv4(System.Net.IPAddress ipAddress)
        {
            byte[] bytes = ipAddress.GetAddressBytes();
            // IPv6 addresses fail here, so this check also works as a family test.
            if (bytes.Length != 4) return true;
            byte firstOctet = bytes[0];
            byte secondOctet = bytes[1];

            // 0.0.0.0/8 - "This" network
            if (firstOctet == 0) return true;

            // 127.0.0.0/8 - Loopback
            if (firstOctet == 127) return true;

            // 169.254.0.0/16 - Link-local
            if (firstOctet == 169 && secondOctet == 254) return true;

            // 224.0.0.0/4 - Multicast
            if (firstOctet >= 224 && firstOctet <= 239) return true;

            // 240.0.0.0/4 - Reserved for future use
            if (firstOctet >= 240) return true;

            // 192.0.0.0/24 - IETF Protocol Assignments
            if (firstOctet == 192 && secondOctet == 0 && bytes[2] == 0) return true;

            // 192.0.2.0/24 - TEST-NET-1
            if (firstOctet == 192 && secondOctet == 0 && bytes[2] == 2) return true;

            // 198.51.100.0/24 - TEST-NET-2
            if (firstOctet == 198 && secondOctet == 51 && bytes[2] == 100) return true;

            // 203.0.113.0/24 - TEST-NET-3
            if (firstOctet == 203 && secondOctet == 0 && bytes[2] == 113) return true;

            // 100.64.0.0/10 - Shared Address Space
            if (firstOctet == 100 && secondOctet >= 64 && secondOctet <= 127) return true;

            return false;
        }

        /// <summary>
        /// Returns true for anything that is not a 16-byte address, or that falls in one of the
        /// ranges listed below, testing prefix bytes directly.
        /// </summary>
        private static bool IsInvalidOrReservedIPv6(System.Net.IPAddress ipAddress)
        {
            byte[] bytes = ipAddress.GetAddressBytes();
            // IPv4 addresses fail here, so this check also works as a family test.
            if (bytes.Length != 16) return true;

            // ::/128 Unspecified address and ::1 Loopback
            if (bytes.All(b => b == 0)) return true;
            if (bytes[15] == 1 && bytes.Take(15).All(b => b == 0)) return true;

            // ff00::/8 - Multicast
            if (bytes[0] == 0xFF) return true;

            // fc00::/7 - Unique Local Addresses
            if ((bytes[0] & 0xFE) == 0xFC) return true;

            // 2001::/32 - Teredo
            if (bytes[0] == 0x20 && bytes[1] == 0x01 && bytes[2] == 0x00 && bytes[3] == 0x00) return true;

            // 2001:10::/28 - ORCHIDv2
            if (bytes[0] == 0x20 && bytes[1] == 0x01 && bytes[2] == 0x00 && (bytes[3] & 0xF0) == 0x10) return true;

            // 2002::/16 - 6to4
            if (bytes[0] == 0x20 && bytes[1] == 0x02) return true;

            // ::/96 - IPv4-compatible addresses
            if (bytes.Take(12).All(b => b == 0)) return true;

            // 64:ff9b::/96 - IPv4/IPv6 translation
            if (bytes[0] == 0x00 && bytes[1] == 0x64 && bytes[2] == 0xFF && bytes[3] == 0x9B && bytes.Skip(4).Take(8).All(b => b == 0)) return true;

            // 100::/64 - Discard-Only Address Block
            if (bytes[0] == 0x01 && bytes.Skip(1).Take(7).All(b => b == 0)) return true;

            // Everything else is accepted, including link-local fe80::/10, which none of the
            // checks above matches.
            return false;
        }
    }
}
