// Test doubles for what the program hands to the web host (011 interfaces): its device tree, one device and the
// rest of its side. The device answers an RCP read with a value of its own, or with the error it is given.
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Tests
{
    /// <summary>
    /// A single object serves as both the device model and its interop, so the host talks to it
    /// through Interop without any other class.
    /// </summary>
    internal sealed class TestDevice : IDeviceModel, IDeviceInterop
    {
        public TestDevice(string name, byte[] rcpValue)
        {
            Id = Guid.NewGuid();
            Name = name;
            RcpValue = rcpValue;
        }

        public byte[] RcpValue { get; }
        /// <summary>The error an RCP request fails with instead of answering the value (none: it answers).</summary>
        public Exception RcpError { get; set; }
        /// <summary>
        /// Set on every RCP request before the error check, so it records the op code even when the
        /// request fails.
        /// </summary>
        public uint LastOpcode { get; private set; }

        /// <summary>
        /// Each instance gets a fresh Guid, so devices made with the same name still have distinct
        /// ids in the tree and in API responses.
        /// </summary>
        public Guid Id { get; }
        public Guid GroupId => Guid.Empty;
        public DeviceState State { get; set; }
        public IEnumerable<VideoLine> VideoLines { get; } = new[] { new VideoLine(1, "Line 1") };
        public Uri Uri => new Uri("http://127.0.0.1/");
        public bool InitialPasswordMode { get; set; }
        public string ModelName => "Test camera";
        public INetworkScanIdentifiers NetworkScanIdentifiers => null;
        public IEnumerable<Guid> LinkedDevices { get; } = new List<Guid>();
        /// <summary>
        /// Returns this same instance, so RcpValue, RcpError and LastOpcode are the state the
        /// host's RCP calls see.
        /// </summary>
        public IDeviceInterop Interop => this;
        public string GUID => Id.ToString();
        public string CTN => "TEST-CTN";
        public string MacAddress => "00-07-5f-00-00-01";
        public string Name { get; }

        public Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, byte[] body, CancellationToken cancellationToken)
        {
            LastOpcode = opcode;
            // A failure comes back as a faulted task rather than a synchronous throw, so callers
            // only see the error when they await it.
            return RcpError == null ? Task.FromResult(RcpValue) : Task.FromException<byte[]>(RcpError);
        }

        public Task Connect(CancellationToken cancellationToken) => Task.CompletedTask;
        /// <summary>
        /// Members the tests don't use throw NotSupportedException, so any test that reaches one
        /// fails instead of receiving a made-up answer.
        /// </summary>
        public Task Reboot(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<byte[]> GetSnapshot(int line, string size, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<Image> GetDeviceImage(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<HttpResponseMessage> DoHttpRequest(HttpRequestMessage request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<IDisposable> Stream(int line, int stream, Action<byte[]> receiveFrame, CancellationToken cancellationToken) => throw new NotSupportedException();
        /// <summary>
        /// Every tag read gives the default of T, whatever tag code and descriptor are asked for.
        /// </summary>
        public T GetDeviceValue<T>(ushort tagCode, ushort numDescr) => default;
        public Task<bool> TryUpdateCredentials(NetworkCredential networkCredential) => Task.FromResult(false);
        public Task<bool> TryUpdateHost(IPAddress ipv4, IPAddress ipv6) => Task.FromResult(false);
    }

    /// <summary>
    /// A flat group with no subgroups; the devices live in a list the provider fills.
    /// </summary>
    internal sealed class TestGroup : IGroup
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name => "All devices";
        public List<IGroup> Groups { get; } = new List<IGroup>();
        public List<IDeviceModel> Devices { get; } = new List<IDeviceModel>();
        /// <summary>
        /// Groups count as equal when they have the same Id, whatever their contents.
        /// </summary>
        public bool Equals(IGroup other) => other != null && other.Id == Id;
    }

    /// <summary>The program's device tree: all its devices in one group.</summary>
    internal sealed class TestDeviceProvider : IDeviceProvider, IHostBehavior
    {
        /// <summary>
        /// GetDeviceTreeAsync always hands out this same instance, so a device added later shows up
        /// in every later listing.
        /// </summary>
        public TestGroup Root { get; } = new TestGroup();

        public event EventHandler<DeviceStateChangedEventArgs> OnDeviceStateChanged;
        public event EventHandler<DeviceListChangedEventArgs> OnDeviceListChanged;
        public event EventHandler OnViewChanged;

        public DeviceProviderType ConfigType => DeviceProviderType.NetworkScan;
        public bool IsDatabaseReadOnly => false;
        public bool SupportsNetworkScan => false;
        public SelectionMode SelectionMode => SelectionMode.AllCameras;

        public Task<IGroup> GetDeviceTreeAsync() => Task.FromResult<IGroup>(Root);

        /// <summary>Adds a device as the program does: it joins the tree, then reports its state.</summary>
        public void Add(TestDevice device)
        {
            // The device joins the tree before the event fires, so a listener that looks the id up
            // in the tree finds it.
            Root.Devices.Add(device);
            // Online is set before the event is raised, so the event carries the new state.
            device.State = DeviceState.Online;
            OnDeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(device.Id, device.State));
        }
    }

    /// <summary>
    /// The program's other services as no-ops: navigation always declines, detection finds no
    /// device, and telemetry is discarded.
    /// </summary>
    internal sealed class TestProgramSide : INavigation, INetworkScanner, ITelemetryClient
    {
        public bool TryNavigate(IEnumerable<(Uri, int)> cameras, Uri target) => false;
        /// <summary>
        /// A null result stands for detection finding no device at the given identifiers.
        /// </summary>
        public Task<INetworkScanDevice> Detect(INetworkScanIdentifiers networkScanIdentifiers, CancellationToken cancellationToken) => Task.FromResult<INetworkScanDevice>(null);
        public Task SubmitTelemetryAsync(string path, string data, string traceParent, string traceState, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
